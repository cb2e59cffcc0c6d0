using System.Text.Json.Serialization;

namespace Agent.Common.Models;

/// <summary>
/// Represents the stored configuration of the computer's unique identifier.
/// </summary>
public class ComputerUuidConfig
{
    /// <summary>
    /// Gets or sets the computer's unique identifier.
    /// </summary>
    [JsonPropertyName("computerUuid")]
    public string? ComputerUuid { get; set; }

    /// <summary>
    /// Gets or sets the last update timestamp.
    /// </summary>
    [JsonPropertyName("lastUpdated")]
    public DateTime? LastUpdated { get; set; }
}

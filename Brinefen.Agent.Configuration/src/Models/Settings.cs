/*
 * Holds an optional URL and an alert limiter flag, and has no data contract attributes of its own.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;
public class Settings : ISettings
{
    public string? Url { get; set; }
    public bool? AlertLimiter { get; set; }
}

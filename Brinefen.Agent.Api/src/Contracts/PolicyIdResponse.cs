using System.Runtime.Serialization;

namespace Brinefen.Agent.Api.Contracts;

/// <summary>
/// Response holding only the policy id.
/// </summary>
[DataContract]
public class PolicyIdResponse
{
    /// <summary>
    ///     The Policy ID.
    /// </summary>
    [DataMember(Name = "policy_id")]
    public int PolicyId { get; set; }
}

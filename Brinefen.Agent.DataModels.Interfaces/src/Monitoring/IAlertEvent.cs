/*
 * One alert the agent can raise, with its identity, text, behaviour flags and free-form
 * properties. Id and the two timestamps have setters, so they can be filled in as the alert is
 * checked and raised.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Monitoring;

public interface IAlertEvent
{
    /// <summary>Backend id of the raised alert.</summary>
    int? Id { get; set; }
    AlertType AlertType { get; }
    string Name { get; }
    string Key { get; }
    string Description { get; }
    bool Updatable { get; }
    bool Clearable { get; }
    bool IsActive { get; }
    /// <summary>
    /// Typed as object, so any shape of data can be attached.
    /// </summary>
    object Properties { get; }
    DateTime? LastCheckedAt { get; set; }
    DateTime? LastAlertedAt { get; set; }
}

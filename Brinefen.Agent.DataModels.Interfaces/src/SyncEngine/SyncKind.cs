/*
 * Which sync ISyncEngine.QueueSync should run; Forced is the default zero value.
 */
namespace Brinefen.Agent.DataModels.Interfaces.SyncEngine;

public enum SyncKind
{
    Forced,
    Large,
    Medium,
    Small,
    Tiny,
    ActionQueue
}

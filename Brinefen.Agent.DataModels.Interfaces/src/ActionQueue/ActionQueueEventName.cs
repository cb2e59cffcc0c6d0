namespace Brinefen.Agent.DataModels.Interfaces.ActionQueue;

/// <summary>Action queue event names; the wire names are the member names.</summary>
public enum ActionQueueEventName
{
    update_available,
    ForceSync,
    RunScript,
    Reboot
}

namespace Brinefen.Agent.DataModels.Interfaces.Splashtop;

/// <summary>Wire values sent to the backend by name; no member is named in the code.</summary>
public enum RemoteAccessEventType
{
}

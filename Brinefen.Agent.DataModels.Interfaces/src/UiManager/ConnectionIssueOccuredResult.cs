namespace Brinefen.Agent.DataModels.Interfaces.UiManager;

/// <summary>Wire values; no member is named in the code.</summary>
public enum ConnectionIssueOccuredResult
{
}

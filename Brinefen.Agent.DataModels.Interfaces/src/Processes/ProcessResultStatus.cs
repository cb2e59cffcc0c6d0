namespace Brinefen.Agent.DataModels.Interfaces.Processes;

/// <summary>Success and Failure equal the exit codes 0 and 1.</summary>
public enum ProcessResultStatus
{
    Success = 0,
    Failure = 1,
    Unknown
}

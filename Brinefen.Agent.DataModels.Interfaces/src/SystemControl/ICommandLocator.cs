namespace Brinefen.Agent.DataModels.Interfaces.SystemControl;

public interface ICommandLocator
{
    /// <summary>True when the command is found on the PATH.</summary>
    Task<bool> ExistsAsync(string command, CancellationToken ct = default);
}

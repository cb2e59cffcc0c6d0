namespace Brinefen.Agent.DataModels.Interfaces.Scripting;

public interface IScriptExecutionArgs
{
    string Path { get; }
    string Title { get; }
    RunAsOption AsUser { get; }

    /// <summary>Null means the executor's default limit.</summary>
    TimeSpan? MaxDuration { get; }
    string Arguments { get; }
}

namespace Brinefen.Agent.DataModels.Interfaces.Scripting;

/// <summary>Marker; the implementer's public properties are its members.</summary>
public interface IScriptExecutionResultPayload
{
}

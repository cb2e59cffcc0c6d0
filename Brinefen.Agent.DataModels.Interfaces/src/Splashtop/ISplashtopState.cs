namespace Brinefen.Agent.DataModels.Interfaces.Splashtop;

/// <summary>Marker; the implementer's public properties are its members.</summary>
public interface ISplashtopState
{
}

namespace Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;

/// <summary>Marker; the implementer's public properties are its members.</summary>
public interface IPhoenixEnvelope
{
}

namespace Brinefen.Agent.DataModels.Interfaces.Ticketing;

/// <summary>Marker; the implementer's public properties are its members.</summary>
public interface ITicket
{
}

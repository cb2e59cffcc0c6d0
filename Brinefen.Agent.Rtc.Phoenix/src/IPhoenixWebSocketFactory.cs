/*
 * Defines how callers obtain a new Phoenix web socket instance.
 */
namespace Brinefen.Agent.Rtc.Phoenix
{
    public interface IPhoenixWebSocketFactory
    {
        IPhoenixWebSocket Create();
    }
}

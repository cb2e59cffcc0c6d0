/*
 * Supplies a new PhoenixWebSocket on each call, used when PhoenixChannel is given no factory.
 */
namespace Brinefen.Agent.Rtc.Phoenix;

internal class DefaultPhoenixWebSocketFactory : IPhoenixWebSocketFactory
{
    public IPhoenixWebSocket Create()
    {
        return new PhoenixWebSocket();
    }
}

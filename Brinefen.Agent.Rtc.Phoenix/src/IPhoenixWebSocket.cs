/*
 * Declares the socket calls a Phoenix channel makes, each with the same signature as the matching
 * member of ClientWebSocket, so an implementation can pass every call straight through.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Brinefen.Agent.Rtc.Phoenix
{
    /// <summary>
    /// The web socket a PhoenixChannel talks through.
    /// </summary>
    public interface IPhoenixWebSocket : IDisposable
    {
        WebSocketState State { get; }

        Task ConnectAsync(Uri uri, CancellationToken cancellationToken);

        Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken);

        Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken);

        Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string? statusDescription, CancellationToken cancellationToken);
    }
}

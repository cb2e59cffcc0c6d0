/*
 * Adapts one ClientWebSocket to the IPhoenixWebSocket contract, so callers depend only on the
 * interface. Each member forwards directly to the wrapped socket. The async members await it with
 * ConfigureAwait(false), so their continuations do not resume on the caller's synchronization
 * context. ConnectAsync has to finish before sending or receiving. A ClientWebSocket can connect
 * only once, so each new connection needs a new instance.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Brinefen.Agent.Rtc.Phoenix
{
    public class PhoenixWebSocket : IPhoenixWebSocket, IDisposable
    {
        private readonly ClientWebSocket _clientWebSocket;

        public PhoenixWebSocket()
        {
            _clientWebSocket = new ClientWebSocket();
        }

        public WebSocketState State => _clientWebSocket.State;

        public string SubProtocol => _clientWebSocket.SubProtocol;

        public WebSocketCloseStatus? CloseStatus => _clientWebSocket.CloseStatus;

        /// <summary>
        /// A null description from the socket becomes an empty string, for example before any close
        /// frame has arrived, so callers never see null here.
        /// </summary>
        public string CloseStatusDescription => _clientWebSocket.CloseStatusDescription ?? string.Empty;

        public async Task ConnectAsync(Uri uri, CancellationToken cancellationToken)
        {
            await _clientWebSocket.ConnectAsync(uri, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken)
        {
            return await _clientWebSocket.ReceiveAsync(buffer, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken)
        {
            await _clientWebSocket.SendAsync(buffer, messageType, endOfMessage, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Sends a close frame and waits for the peer's close frame, completing the full close
        /// handshake.
        /// </summary>
        public async Task CloseAsync(WebSocketCloseStatus closeStatus, string? statusDescription, CancellationToken cancellationToken)
        {
            await _clientWebSocket.CloseAsync(closeStatus, statusDescription, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Sends only this side's close frame without waiting for the peer, so receiving can
        /// continue until the server finishes closing.
        /// </summary>
        public async Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string? statusDescription, CancellationToken cancellationToken)
        {
            await _clientWebSocket.CloseOutputAsync(closeStatus, statusDescription, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Ends the connection at once without a handshake, cancelling pending operations and
        /// leaving State as Aborted.
        /// </summary>
        public void Abort()
        {
            _clientWebSocket.Abort();
        }

        public void Dispose()
        {
            _clientWebSocket?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}

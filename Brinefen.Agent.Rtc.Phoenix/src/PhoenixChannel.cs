/*
 * Keeps a Phoenix websocket session alive. The constructor runs the caller's configuration,
 * validates it and fixes the endpoint; StartAsync links the caller's token with an internal one
 * and retries the connection. Each successful connect swaps in a fresh socket, starts a receive
 * loop and a heartbeat loop on the thread pool, then sends one join per channel and returns the
 * joins' reply handlers without waiting for the replies. Each envelope sent registers a
 * PhoenixReplyHandler under its ref, and the receive loop resolves it when a frame with that ref
 * arrives; any other frame is dispatched by event name. Send failures, loop exits, heartbeat
 * timeouts and phx_close or phx_error frames all lead to OnDisconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;
using Brinefen.Agent.DataModels.Interfaces.ServiceAbstractions;
using Brinefen.Agent.Extensions.System;

namespace Brinefen.Agent.Rtc.Phoenix;

public class PhoenixChannel : IPhoenixChannel
{
    /// <summary>
    /// Every subscriber is adapted to this shape so the receive loop can call all handlers alike
    /// with the raw envelope.
    /// </summary>
    private delegate Task MessageHandler(PhoenixEnvelope msg);

    /// <summary>
    /// Collects the endpoint, query parameters, channel names and per-event handlers. Each wrapper
    /// it builds captures the owning channel, so message contexts can send responses through it.
    /// </summary>
    private class Configurator : IPhoenixChannelConnectConfigurator
    {
        private readonly PhoenixChannel _channel;

        public Configurator(PhoenixChannel channel)
        {
            _channel = channel;
        }

        /// <summary>
        /// Stays null until Connect is called; the PhoenixChannel constructor rejects a null value.
        /// </summary>
        public string Uri { get; private set; }

        public List<KeyValuePair<string, string>> Params { get; } = new();

        public List<string> Channels { get; } = new();

        /// <summary>
        /// Handlers for one event run in registration order. The constructor later overwrites the
        /// lists for phx_close, phx_error and phx_reply, discarding anything registered for those
        /// names.
        /// </summary>
        public Dictionary<string, List<MessageHandler>> Handlers { get; } = new();

        /// <summary>
        /// Disconnected replaces any earlier action, so only the last one is kept.
        /// </summary>
        public Action OnDisconnected;

        public Func<PhoenixEnvelope, Task>? ReplyRaw;

        public IPhoenixChannelConfigurator Disconnected(Action action)
        {
            OnDisconnected = action;
            return this;
        }

        public IPhoenixChannelConnectConfigurator Connect(string uri)
        {
            Uri = uri;
            return this;
        }

        public IPhoenixChannelConnectConfigurator With(string key, string value)
        {
            // A null value becomes empty, which later yields "key=" in the query string.
            Params.Add(new KeyValuePair<string, string>(key, value ?? string.Empty));
            return this;
        }

        public IPhoenixChannelConfigurator Join(string channel)
        {
            Channels.Add(channel);
            return this;
        }

        public IPhoenixChannelConfigurator Subscribe(string @event, Func<IConsumeContext, Task> consumer)
        {
            AddHandler(@event, MakeSubscriber(consumer));
            return this;
        }

        public IPhoenixChannelConfigurator Subscribe<T>(string @event, Func<IConsumeContext<T>, Task> consumer) where T : class
        {
            AddHandler(@event, MakeSubscriber<T>(consumer));
            return this;
        }

        public IPhoenixChannelConfigurator Subscribe(IEnumerable<IPhoenixConsumer> handlers)
        {
            foreach (var handler in handlers)
            {
                // Null entries in the sequence are skipped silently.
                if (handler != null)
                {
                    AddHandler(handler.EventName, MakeSubscriber(handler));
                }
            }

            return this;
        }

        private void AddHandler(string @event, MessageHandler handler)
        {
            // The list is created on first use; registering the same consumer twice makes it run
            // twice per frame.
            if (!Handlers.TryGetValue(@event, out var list))
            {
                Handlers.Add(@event, list = new List<MessageHandler>());
            }

            list.Add(handler);
        }

        public IPhoenixChannelConfigurator AfterJoin(Func<PhoenixEnvelope, Task> func)
        {
            ReplyRaw = func;
            return this;
        }

        private MessageHandler MakeSubscriber(Func<IConsumeContext, Task> consumer)
        {
            // Each frame gets a fresh context bound to this channel.
            return envelope => consumer(new PhoenixMessageContext(_channel, envelope));
        }

        private MessageHandler MakeSubscriber<T>(Func<IConsumeContext<T>, Task> consumer) where T : class
        {
            return envelope => consumer(new PhoenixMessageContext<T>(_channel, envelope));
        }

        private MessageHandler MakeSubscriber(IPhoenixConsumer handler)
        {
            return envelope => handler.HandleAsync(new PhoenixMessageContext(_channel, envelope));
        }
    }

    private readonly ILogger _logger;
    /// <summary>
    /// Pending replies keyed by ref. An entry is removed when a frame with that ref arrives or when
    /// its send fails, and all entries are cleared on Dispose.
    /// </summary>
    private readonly ConcurrentDictionary<string, IPhoenixReplyHandler> _replyHandlers = new();
    /// <summary>
    /// Supplies the random factor in the retry delay.
    /// </summary>
    private readonly Random _random = new Random();

    private readonly Uri _uri;
    private readonly IPhoenixWebSocketFactory _webSocketFactory;
    /// <summary>
    /// Replaced on every connection attempt; null until the first one.
    /// </summary>
    private IPhoenixWebSocket? _socket;
    private readonly Configurator _configurator;
    /// <summary>
    /// Set by the first OnDisconnected and never reset, so the disconnect callback runs at most
    /// once for the life of this instance, even across later StartAsync calls.
    /// </summary>
    private bool _onDisconnectedRaised;
    /// <summary>
    /// Volatile because the loops read it on pool threads while Dispose writes it.
    /// </summary>
    private volatile bool _disposed;

    private readonly CancellationTokenSource _internalCancellationTokenSource;
    /// <summary>
    /// Recreated on each StartAsync call so that either the caller's token or Dispose stops the
    /// connect, the loops and the delays.
    /// </summary>
    private CancellationTokenSource? _combinedCancellationTokenSource;

    private volatile bool _isConnected;
    public bool IsConnected => _isConnected;

    private Task? _mainLoopTask;
    private Task? _heartbeatLoopTask;

    /// <summary>
    /// Up to five attempts. Before attempt n (n ≥ 1) the wait is n times a random value in [1000,
    /// 3000) ms, so the four waits together stay under 30 seconds.
    /// </summary>
    private const int ReconnectDelayMin = 1000;
    private const int ReconnectDelayMax = 3000;
    private const int ReconnectBackoffSteps = 5;

    public PhoenixChannel(Action<IPhoenixChannelConfigurator> configure, ILogger logger, IPhoenixWebSocketFactory? webSocketFactory = null)
    {
        _logger = logger;
        _internalCancellationTokenSource = new CancellationTokenSource();
        _configurator = new Configurator(this);

        // The configuration runs before validation so that it can set Uri and Channels; a missing
        // value throws here.
        configure(_configurator);

        if (_configurator.Uri == null)
        {
            throw new InvalidOperationException("No endpoint address is defined");
        }

        if (_configurator.Channels.Count <= 0)
        {
            throw new InvalidOperationException("No channels were defined");
        }

        // Assignment, not AddHandler, so these internal handlers replace any user subscriptions to
        // the same events.
        _configurator.Handlers[Phoenix.Close] = [OnPhoenixCloseAsync];
        _configurator.Handlers[Phoenix.Error] = [OnPhoenixErrorAsync];
        _configurator.Handlers[Phoenix.Reply] = [OnPhoenixReplyAsync];

        // A malformed address makes the Uri constructor throw, failing construction.
        _uri = MakeEndpointUri();
        _webSocketFactory = webSocketFactory ?? new DefaultPhoenixWebSocketFactory();
    }

    public void Dispose()
    {
        // A repeated Dispose returns at once.
        if (_disposed) return;
        _disposed = true;
        _isConnected = false;

        try
        {
            // The internal source is linked into the combined token, so cancelling it stops both
            // loops and any pending retry delay.
            _internalCancellationTokenSource?.Cancel();

            var tasks = new List<Task>();
            if (_mainLoopTask != null) tasks.Add(_mainLoopTask);
            if (_heartbeatLoopTask != null) tasks.Add(_heartbeatLoopTask);

            if (tasks.Count > 0)
            {
                try
                {
                    // With a timeout, WaitAll returns false after 5 seconds instead of throwing,
                    // so a stuck loop does not block disposal. A loop task cancelled before it
                    // started surfaces as an OperationCanceledException and is swallowed here.
                    Task.WaitAll(tasks.ToArray(), TimeSpan.FromSeconds(5));
                }
                catch (AggregateException ex) when (ex.InnerException is OperationCanceledException)
                {
                }
            }

            foreach (var handler in _replyHandlers.Values)
            {
                try
                {
                    // Cancelling makes any awaiter of WaitReply on these handlers see cancellation
                    // rather than waiting out its timeout.
                    if (handler is PhoenixReplyHandler ph) ph.Cancel();
                }
                catch
                {
                }
            }

            _replyHandlers.Clear();
        }
        finally
        {
            // Runs even if waiting threw, so the socket and token sources are always released.
            _socket?.Dispose();
            _internalCancellationTokenSource?.Dispose();
            _combinedCancellationTokenSource?.Dispose();
            GC.SuppressFinalize(this);
        }
    }

    public async Task<IEnumerable<IPhoenixReplyHandler>?> StartAsync(CancellationToken parentCancellationToken = default)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(PhoenixChannel));

        _combinedCancellationTokenSource?.Dispose();
        _combinedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(parentCancellationToken, _internalCancellationTokenSource.Token);

        // The result is null when every attempt fails or the start is cancelled; otherwise it
        // holds the join reply handlers.
        return await ConnectWithRetryAsync(_combinedCancellationTokenSource.Token).ConfigureAwait(false);
    }

    private async Task<IEnumerable<IPhoenixReplyHandler>?> ConnectWithRetryAsync(CancellationToken cancellationToken)
    {
        var attempt = 0;
        while (attempt < ReconnectBackoffSteps)
        {
            try
            {
                if (attempt > 0)
                {
                    // Example: on attempt 2, a random value of 1500 gives a 3000 ms wait.
                    var delay = attempt * _random.Next(ReconnectDelayMin, ReconnectDelayMax);
                    _logger.Debug("Connection attempt {attempt} in {delay} ms...", attempt, delay);
                    await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                }

                // The first attempt that completes without throwing ends the loop, even if it
                // returned null because the channel was disposed.
                return await ConnectOnceAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation, including during the delay, stops retrying at once rather than
                // counting as a failed attempt.
                _logger.Information("Phoenix channel connection was cancelled");
                return null;
            }
            catch (Exception ex)
            {
                _logger.Warning("PhoenixChannel {channelName} connection attempt {attempt} failed: {message}", _configurator.Uri, attempt + 1, ex.Message);
            }

            // After the last failed attempt, this returns before the loop condition is checked
            // again.
            if (attempt == ReconnectBackoffSteps - 1)
            {
                _logger.Error("All connection attempts failed");
                return null;
            }

            attempt++;
        }

        return null;
    }

    private async Task<List<IPhoenixReplyHandler>> ConnectOnceAsync(CancellationToken ct)
    {
        if (_disposed) return null;

        _logger.Debug("Connecting...");
        // A client web socket connects only once, so every attempt gets a fresh one.
        _socket?.Dispose();
        // A failed ConnectAsync throws to the retry loop before any loop task is started.
        _socket = _webSocketFactory.Create();
        await _socket.ConnectAsync(_uri, ct).ConfigureAwait(false);
        _isConnected = true;
        _logger.Information("Connected");

        // Both loops start before the joins are sent, so join replies are read as they arrive.
        _mainLoopTask = Task.Run(() => MainLoopAsync(ct), ct);
        _heartbeatLoopTask = Task.Run(() => HeartbeatLoopAsync(ct), ct);

        var joinReplyHandlers = new List<IPhoenixReplyHandler>();

        // Joins are sent one at a time. A failed send returns null and is left out, and it has
        // already raised OnDisconnected.
        foreach (var channelName in _configurator.Channels)
        {
            if (_disposed) return null;
            ct.ThrowIfCancellationRequested();

            var handler = await TryJoinAsync(channelName).ConfigureAwait(false);
            if (handler != null)
            {
                joinReplyHandlers.Add(handler);
            }
        }

        return joinReplyHandlers;
    }

    private async Task<IPhoenixReplyHandler?> SendAsync(string channel, string @event, object payload, CancellationToken cancellationToken = default)
    {
        // Refuses to send before connecting or after a disconnect, returning null.
        if (!_isConnected)
        {
            _logger.Warning("Cannot send message: channel is not connected");
            return null;
        }

        var envelope = Phoenix.MakeEnvelope(channel, @event, null, payload);

        return await SendAsync(envelope, cancellationToken).ConfigureAwait(false);
    }

    private async Task<IPhoenixReplyHandler?> TryJoinAsync(string channelName)
    {
        _logger.Debug("Joining {channel}...", channelName);

        // Calls the internal overload directly, so a join is not gated by _isConnected. The ref
        // comes from the shared counter and the payload is an empty object.
        var result = await SendAsync(Phoenix.MakeEnvelope(channelName, Phoenix.Join)).ConfigureAwait(false);
        _logger.Debug("Join request sent");
        return result;
    }

    internal async Task<PhoenixReplyHandler?> SendAsync(PhoenixEnvelope envelope, CancellationToken ct = default)
    {
        try
        {
            // Envelopes built without a ref, such as the heartbeat, get a GUID so that their reply
            // can still be matched.
            if (string.IsNullOrEmpty(envelope.Ref))
            {
                envelope.Ref = System.Guid.NewGuid().ToString();
            }

            var data = Phoenix.SerializeToBytes(envelope);

            // The handler is registered before the frame goes out, so even an immediate reply
            // finds it. If the ref is already pending, TryAdd keeps the earlier entry and this
            // handler is not the one the receive loop resolves.
            var replyHandler = new PhoenixReplyHandler(envelope.Ref ?? string.Empty);
            _replyHandlers.TryAdd(envelope.Ref ?? string.Empty, replyHandler);

            // Any failure here, including having no socket yet, is handled by the catch below.
            await _socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, ct).ConfigureAwait(false);

            return replyHandler;
        }
        catch (Exception ex)
        {
            // The pending entry is dropped and the channel marked disconnected; callers get null
            // and treat the message as not sent.
            _replyHandlers.TryRemove(envelope.Ref ?? string.Empty, out _);
            OnDisconnected();
            _logger.Warning(ex, "Failed to send message to websocket {url}", _configurator.Uri);
            return null;
        }
    }

    private async Task MainLoopAsync(CancellationToken ct)
    {
        // A pooled 4096-byte chunk buffer; longer messages are gathered in messageBuffer across
        // reads until EndOfMessage. For example, a 10000-byte message arrives as 4096, 4096 and
        // 1808 bytes.
        byte[] buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(4096);
        MemoryStream messageBuffer = new MemoryStream();

        try
        {
            // The loop also ends once the socket leaves the Open state, and the finally block then
            // raises OnDisconnected.
            while (_socket.State == WebSocketState.Open && !_disposed)
            {
                WebSocketReceiveResult result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), ct).ConfigureAwait(false);
                _logger.Debug("Received messageType: {messageType}; count: {count}", result.MessageType, result.Count);

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    // Answers the server's close by closing the output side, then leaves the loop.
                    await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", ct).ConfigureAwait(false);
                    break;
                }

                await messageBuffer.WriteAsync(buffer, 0, result.Count, ct).ConfigureAwait(false);

                if (result.EndOfMessage)
                {
                    try
                    {
                        // GetBuffer avoids a copy; the span is cut to Length because the
                        // underlying array can be larger than the data written.
                        var msg = Phoenix.Deserialize(messageBuffer.GetBuffer().AsSpan(0, (int)messageBuffer.Length));

                        if (msg == null)
                        {
                            _logger.Warning("Invalid message received: {message}", Encoding.UTF8.GetString(messageBuffer.ToArray()));
                            // Continuing still passes through the finally block, which clears the
                            // buffer for the next message.
                            continue;
                        }

                        _logger.Debug("MSG: {ref} {topic} {event} {payload}", msg?.Ref, msg?.Topic, msg?.Event, msg?.Payload);

                        // Matching by ref comes first: a frame that answers a pending send
                        // resolves it and is not dispatched by event. Phoenix replies with no
                        // pending ref fall through to OnPhoenixReplyAsync.
                        if (_replyHandlers.TryRemove(msg?.Ref ?? string.Empty, out var replyHandler))
                        {
                            replyHandler.Resolve(msg);
                        }
                        else if (_configurator.Handlers.TryGetValue(msg?.Event ?? string.Empty, out var handlers))
                        {
                            foreach (var handler in handlers)
                            {
                                // Handlers are awaited one by one on the receive loop, so a slow
                                // handler delays reading the next frame.
                                await handler(msg);
                            }
                        }
                        else
                        {
                            _logger.Warning("No matching handlers for event {event}", msg?.Event);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions thrown by handlers also land here and skip the remaining
                        // handlers for that frame, but the loop keeps receiving.
                        _logger.Error(ex, "Error deserializing message: {msg}", Encoding.UTF8.GetString(messageBuffer.ToArray()));
                    }
                    finally
                    {
                        // Truncates and rewinds the stream so the next message starts at offset
                        // zero.
                        messageBuffer.SetLength(0);
                        messageBuffer.Position = 0;
                    }
                }
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            _logger.Debug("Main loop cancelled");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error in main loop");
        }
        finally
        {
            // The buffer goes back to the pool on every exit path, and a disconnect is raised
            // unless the channel is being disposed.
            System.Buffers.ArrayPool<byte>.Shared.Return(buffer);
            if (!_disposed)
            {
                OnDisconnected();
            }
            _logger.Debug("Receive loop stopped");
        }
    }

    /// <summary>
    /// Sends a heartbeat, waits up to 10 seconds for its reply, then sleeps 30 seconds. A missed
    /// reply throws TimeoutException, which ends the loop below. A failed send returns null;
    /// OnDisconnected has then already run, and the loop simply tries again after the sleep.
    /// </summary>
    private async Task HeartbeatLoopAsync(CancellationToken ct)
    {
        try
        {
            while (!_disposed)
            {
                ct.ThrowIfCancellationRequested();
                // The empty ref is replaced by a GUID in SendAsync.
                var replyHandler = await SendAsync(new PhoenixEnvelope { Topic = "phoenix", Event = "heartbeat" }, ct).ConfigureAwait(false);
                if (replyHandler != null)
                {
                    await replyHandler.WaitReply(ct).ConfigureAwait(false);
                    _logger.Verbose("heartbeat success");
                }

                await Task.Delay(TimeSpan.FromSeconds(30), ct).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            _logger.Debug("Heartbeat loop cancelled");
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Heartbeat not received. Connection lost");
            if (!_disposed)
            {
                OnDisconnected();
            }
        }
    }

    private Task OnPhoenixCloseAsync(PhoenixEnvelope envelope)
    {
        _logger.Information("Phoenix close event received: {payload}", envelope.Payload);
        OnDisconnected();
        return Task.CompletedTask;
    }

    private Task OnPhoenixErrorAsync(PhoenixEnvelope envelope)
    {
        _logger.Error("Phoenix error event received: {payload}", envelope.Payload);
        OnDisconnected();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only logs: replies matching a pending ref were already consumed by ref in the receive loop.
    /// </summary>
    private Task OnPhoenixReplyAsync(PhoenixEnvelope envelope)
    {
        _logger.Debug("Phoenix reply event received: {ref} {payload}", envelope.Ref, envelope.Payload);
        return Task.CompletedTask;
    }

    private void OnDisconnected()
    {
        // Interlocked.Exchange returns the previous flag, so only the first caller across all
        // threads gets past this check.
        if (_disposed || Interlocked.Exchange(ref _onDisconnectedRaised, true)) return;
        _logger.Warning("Phoenix channel {channelName} has been disconnected. Is Disconnected raised: {raised}", _configurator.Uri, _onDisconnectedRaised);
        _isConnected = false;

        _configurator.OnDisconnected.SafeInvoke("");
    }

    private Uri MakeEndpointUri()
    {
        var builder = new StringBuilder(_configurator.Uri).Append("/websocket");
        char separator = '?';
        foreach (var kvp in _configurator.Params)
        {
            builder.Append(separator)
                   .Append(Uri.EscapeDataString(kvp.Key))
                   .Append('=')
                   .Append(Uri.EscapeDataString(kvp.Value));
            separator = '&';
        }
        return new Uri(builder.ToString());
    }
}

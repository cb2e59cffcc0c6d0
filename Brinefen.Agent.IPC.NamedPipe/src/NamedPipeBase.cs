/*
 * Shared message transport for the client and server pipes. Outgoing messages are built by the
 * message factory and written under an async lock; a request that needs a reply registers an
 * awaiter first and then waits on it. ReadLoop runs for the life of a connection, parsing each
 * 30-byte header and its body, handing replies to the awaiter manager and raising MessageReceived
 * for everything else. Subclasses create the stream in Initialize, call OnConnected and start
 * ReadLoop.
 */
using Nito.AsyncEx;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Extensions.System;
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Brinefen.Agent.IPC.NamedPipe;

public abstract class NamedPipeBase<TMessageType> : IConnection<TMessageType> where TMessageType : Enum
{
    protected readonly string name;

    protected readonly ILogger logger;

    protected readonly IIpcSettings ipcSettings;

    private readonly IMessageFactory _messageFactory;

    /// <summary>
    /// Serializes writes so that the header and body of one message are not split by another send.
    /// </summary>
    private readonly AsyncLock _sendLock = new AsyncLock();

    private readonly CommunicationMessageAwaitManager<TMessageType> _awaiterManager = new CommunicationMessageAwaitManager<TMessageType>();

    /// <summary>
    /// Only OnConnected and OnDisconnected change this; SendMessage refuses to write while it is
    /// false.
    /// </summary>
    public bool IsConnected { get; private set; }

    public event EventHandler Connected;

    public event EventHandler Disconnected;

    public event EventHandler<IMessageBase<TMessageType>> MessageReceived;

    protected string FullPipeName { get; }

    protected PipeStream Pipe { get; set; }

    protected NamedPipeBase(string name, ILogger logger, IMessageFactory messageFactory, IIpcSettings ipcSettings)
    {
        this.name = name;
        this.logger = logger;
        _messageFactory = messageFactory;
        this.ipcSettings = ipcSettings;
        // ipcSettings must already be assigned, since GetFullPipeName reads it.
        this.FullPipeName = GetFullPipeName();
    }

    public async Task SendMessage(TMessageType type, object payload, Guid? answerTo = null)
    {
        MessageBase<TMessageType> message = _messageFactory.CreateMessage(type, payload, answerTo);
        await SendMessage(message).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Logs failures at Verbose level and swallows them, so a broadcast to many pipes continues
    /// past a broken one.
    /// </summary>
    public async Task SendMessageSafe(TMessageType type, object payload, Guid? answerTo = null)
    {
        try
        {
            await SendMessage(type, payload, answerTo).ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (Exception e)
        {
            logger.Verbose(e, "Failed to send message to name pipe {messageType} {@message}", type, payload);
        }
    }

    public async Task SendMessage(IMessageBase<TMessageType> message)
    {
        // With no stream yet, the message is dropped without error.
        if (Pipe != null)
        {
            // Both the flag set by OnConnected and, for a client, the stream's own state must show
            // a connection, or InvalidOperationException is thrown.
            if (!IsConnected)
            {
                throw new InvalidOperationException("Pipe is not connected.");
            }
            if (Pipe is NamedPipeClientStream client && !client.IsConnected)
            {
                throw new InvalidOperationException("Pipe is not connected.");
            }
            using (await _sendLock.LockAsync())
            {
                await message.WriteTo(Pipe).ConfigureAwait(continueOnCapturedContext: false);
                // Flushing inside the lock pushes the whole message out before the next sender
                // writes.
                await Pipe.FlushAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }
    }

    public async Task<IMessageBase<TMessageType>> SendMessageAndWaitResponse(TMessageType type, object payload, Guid? answerTo = null, TimeSpan? awaitTimeout = null)
    {
        MessageBase<TMessageType> message = _messageFactory.CreateMessage(type, payload, answerTo);
        // Registering before sending matters: a reply that arrived before registration would find
        // no awaiter and be raised through MessageReceived instead.
        CommunicationMessageAwaiter<TMessageType> awaiter = await _awaiterManager.RegisterMessage(message, awaitTimeout).ConfigureAwait(continueOnCapturedContext: false);
        await SendMessage(message).ConfigureAwait(continueOnCapturedContext: false);
        // Throws NamedPipeResponseTimeoutException when no reply with this message's id arrives in
        // time.
        return await awaiter.WaitResponse().ConfigureAwait(continueOnCapturedContext: false);
    }

    public async Task<T> SendMessageAndWaitResponse<T>(TMessageType type, object payload, Guid? answerTo = null, TimeSpan? awaitTimeout = null)
    {
        return (await SendMessageAndWaitResponse(type, payload, answerTo, awaitTimeout).ConfigureAwait(continueOnCapturedContext: false)).To<T>();
    }

    protected async Task ReadLoop(CancellationToken cancellationToken = default(CancellationToken))
    {
        try
        {
            byte[] headerBuffer = new byte[30];
            while (Pipe != null && await Pipe.ReadAsync(headerBuffer, 0, 30, cancellationToken).ConfigureAwait(continueOnCapturedContext: false) > 0)
            {
                MessageHeader header = MessageHeader.FromByteArray(headerBuffer);
                int read = 0;
                // The body is read in chunks of at most 81920 bytes. For ContentLength 200000 the
                // chunk is 81920 bytes and the loop needs at least three reads (81920, 81920,
                // 36160); for ContentLength 0 the chunk is empty, the loop is skipped and the body
                // is an empty array.
                byte[] chunk = new byte[Math.Min(header.ContentLength, 81920)];
                using MemoryStream content = new MemoryStream();
                while (read < header.ContentLength)
                {
                    int bytesToRead = Math.Min(chunk.Length, checked(header.ContentLength - read));
                    int count = await Pipe.ReadAsync(chunk, 0, bytesToRead, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    // A zero-byte read means the other end closed mid-body; the resulting
                    // EndOfStreamException lands in the general catch below, which logs a warning
                    // and raises Disconnected.
                    if (count == 0)
                    {
                        throw new EndOfStreamException("Pipe closed before message content was fully received.");
                    }
                    content.Write(chunk, 0, count);
                    // Checked arithmetic turns an int overflow into an OverflowException, which
                    // the general catch also handles.
                    read = checked(read + count);
                }
                byte[] contentBuffer = content.ToArray();
                MessageBase<TMessageType> message = _messageFactory.CreateMessage<TMessageType>(header, contentBuffer);
                logger.Debug("Message {messageId} of type {messageType} received.", message.MessageId, message.Type);
                // A message that answers a pending request completes its awaiter and is not raised
                // as MessageReceived.
                if (!_awaiterManager.Release(message, CancellationToken.None))
                {
                    this.MessageReceived?.Invoke(this, message);
                }
            }
            // A zero-byte header read means the peer closed the pipe.
            logger.Information("client disconnected from named pipe {name}", name);
            this.Disconnected?.Invoke(this, EventArgs.Empty);
        }
        catch (OperationCanceledException)
        {
            // Cancellation of the token, which the subclasses' Dispose methods trigger, is treated
            // as a shutdown, so Disconnected is not raised here.
            logger.Debug("Shutting down named pipe {name}", name);
        }
        catch (ObjectDisposedException)
        {
            logger.Information("client disconnected from named pipe {name}", name);
            this.Disconnected?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception e)
        {
            logger.Warning(e, "can't read message from named pipe {name}", name);
            this.Disconnected?.Invoke(this, EventArgs.Empty);
        }
    }

    protected void OnConnected()
    {
        IsConnected = true;
        this.Connected?.Invoke(this, EventArgs.Empty);
    }

    protected void OnDisconnected()
    {
        IsConnected = false;
        this.Disconnected?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// NamedPipeServer calls these just before and after creating its stream; NamedPipeClient never
    /// calls them.
    /// </summary>
    protected abstract void BeforePipeInitialization();

    protected abstract void AfterPipeInitialization();

    public abstract bool Initialize();

    private string GetFullPipeName()
    {
        // string.Format puts the name into the configured format's {0} placeholder; for example, a
        // format "app.{0}" and the name "ui.5" give "app.ui.5".
        return string.Format(ipcSettings.NamedPipeNameFormat, name);
    }
}

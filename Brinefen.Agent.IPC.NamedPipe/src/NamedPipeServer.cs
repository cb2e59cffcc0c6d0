/*
 * Server end of one pipe name. Initialize replaces any earlier stream, creates a single-instance
 * server stream and starts waiting for a client in the background. Once a client connects, it
 * marks the connection open and reads messages until the pipe ends; a failure before or during
 * reading marks it closed through OnDisconnected. Dispose cancels the wait or read and closes the
 * stream.
 */
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Extensions.System;
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Brinefen.Agent.IPC.NamedPipe;

public class NamedPipeServer<TMessageType> : NamedPipeBase<TMessageType>, IDisposable, INamedPipeServer<TMessageType>,
    IConnection<TMessageType>
    where TMessageType : Enum
{
    public delegate NamedPipeServer<TMessageType> Factory(string name);

    private CancellationTokenSource _cancelSource;

    public NamedPipeServer(string name, ILogger logger, IMessageFactory messageFactory,
        IIpcSettings ipcSettings) :
        base(name, logger, messageFactory, ipcSettings)
    {
    }

    public override bool Initialize()
    {
        try
        {
            if (Pipe != null)
            {
                ActionExtensions.SafeInvoke(delegate
                {
                    Pipe.Dispose();
                    Pipe = null;
                });
            }
            BeforePipeInitialization();
            // A maximum of one instance means only one client can be connected to this pipe name
            // at a time; MultiUserNamedPipeServer gives each user their own name.
            Pipe = new NamedPipeServerStream(FullPipeName, PipeDirection.InOut, 1,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            AfterPipeInitialization();
            // Not awaited, so Initialize returns as soon as the stream exists, before any client
            // connects.
            WaitingForConnectionLoopAsync();
            logger.Information("Created named pipe server with name {name}", name);
            return true;
        }
        catch (Exception e)
        {
            logger.Warning(e, "Failed to initialize pipe server with name {name}", name);
            return false;
        }
    }

    protected override void BeforePipeInitialization()
    {
    }

    protected override void AfterPipeInitialization()
    {
    }

    public void Dispose()
    {
        _cancelSource?.Cancel();
        if (Pipe != null)
        {
            ActionExtensions.SafeInvoke(delegate
            {
                Pipe.Dispose();
                Pipe = null;
            });
        }
        _cancelSource?.Dispose();
        _cancelSource = null;
        GC.SuppressFinalize(this);
    }

    private async Task WaitingForConnectionLoopAsync()
    {
        try
        {
            // The token source survives reinitialization and is replaced only after Dispose has
            // cleared it.
            if (_cancelSource == null)
            {
                _cancelSource = new CancellationTokenSource();
            }
            await (Pipe as NamedPipeServerStream).WaitForConnectionAsync(_cancelSource.Token).ConfigureAwait(false);
            logger.Debug("Client connected to {name} named server-side pipe", name);
            OnConnected();
            // Returns when the client disconnects; ReadLoop raises Disconnected itself in that
            // case.
            await ReadLoop(_cancelSource.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation, as Dispose causes, ends the wait without raising Disconnected.
            logger.Information("Operation canceled. Client disconnected from {name} named server-side pipe", name);
        }
        catch (Exception e)
        {
            logger.Warning(e, "Error during initialize reading loop from named-pipe {name}", name);
            OnDisconnected();
        }
    }
}

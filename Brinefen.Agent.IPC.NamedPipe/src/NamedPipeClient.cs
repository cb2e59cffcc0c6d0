/*
 * Client end of a pipe. Initialize replaces any earlier stream, connects to the server pipe on the
 * local machine, starts ReadLoop in the background and marks the connection open. Dispose cancels
 * the read loop and closes the stream.
 */
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Extensions.System;
using System;
using System.IO.Pipes;
using System.Threading;

namespace Brinefen.Agent.IPC.NamedPipe;

public class NamedPipeClient<TType> : NamedPipeBase<TType>, IDisposable, INamedPipeClient<TType>, IConnection<TType> where TType : Enum
{
    public delegate INamedPipeClient<TType> Factory(string name);

    /// <summary>
    /// Created on the first Initialize and kept across reconnects; Dispose cancels it and clears
    /// it, so the next Initialize makes a new one.
    /// </summary>
    private CancellationTokenSource _cancelSource;

    public NamedPipeClient(string name, ILogger logger, IMessageFactory messageFactory, IIpcSettings ipcSettings)
        : base(name, logger, messageFactory, ipcSettings)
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
            Pipe = new NamedPipeClientStream(".", FullPipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            (Pipe as NamedPipeClientStream).Connect(1000);
            if (_cancelSource == null)
            {
                _cancelSource = new CancellationTokenSource();
            }
            // Not awaited: the loop keeps reading after Initialize returns and handles its own
            // exceptions.
            ReadLoop(_cancelSource.Token);
            OnConnected();
            logger.Debug("Named pipe client {name} initialized.", name);
            return true;
        }
        catch (Exception e)
        {
            logger.Warning(e, "Can't connect to named pipe client {name}", name);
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
        try
        {
            Pipe?.Dispose();
            Pipe = null;
        }
        catch (Exception e)
        {
            logger.Debug(e, "Error on dispose named pipe");
        }
        _cancelSource?.Dispose();
        _cancelSource = null;
        GC.SuppressFinalize(this);
    }
}

/*
 * Routes messages from a named pipe server to the handler whose HandlerName matches the message
 * type's name, passing the handler both the message and the pipe server. The constructor
 * subscribes to the events before calling Initialize, and calls Initialize again on every
 * disconnect.
 */
using System.Text.Json;
using Serilog;
using Brinefen.Agent.Extensions;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.Features.Ipc;
using Brinefen.Agent.IPC.NamedPipe;

namespace Agent.Common.Services;

public class CliManagerService
{
    private readonly ILogger _logger;
    private readonly NamedPipeServer<CliMessageTypes> _pipeServer;
    private readonly IEnumerable<IMessageHandler> _handlers;

    public CliManagerService(
        ILogger logger,
        NamedPipeServer<CliMessageTypes> pipeServer,
        IEnumerable<IMessageHandler> handlers
    )
    {
        _logger = logger;
        _handlers = handlers;
        _pipeServer = pipeServer;
        _pipeServer.MessageReceived += PipeServerOnMessageReceived;
        _pipeServer.Disconnected += (sender, args) => _pipeServer.Initialize();
        _pipeServer.Initialize();
    }
    
    private async void PipeServerOnMessageReceived(object? sender, Brinefen.Agent.DataModels.Interfaces.Ipc.IMessageBase<CliMessageTypes> message)
    {
        // The catch keeps handler exceptions from leaving this async void method; they are only
        // logged.
        try
        {
            // The first handler whose name equals the enum name, ignoring case, wins; with no
            // match the message is dropped without a log entry.
            var handler = _handlers.FirstOrDefault(h => string.Equals(h.HandlerName, message.Type.ToString(), StringComparison.CurrentCultureIgnoreCase));
            if (handler != null)
                await handler.HandleAsync(message, _pipeServer);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error while handling message: {Message}", e.Message);
        }
    }
}

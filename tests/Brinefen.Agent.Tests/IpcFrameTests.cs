using Agent.Common.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.IPC.NamedPipe;
using Brinefen.Agent.IPC.NamedPipe.Json;
using Serilog;
using Xunit;

namespace Brinefen.Agent.Tests;

public class IpcFrameTests
{
    [Fact]
    public async Task MessageIsReadBackWithItsTypeIdAndPayload()
    {
        Directory.CreateDirectory("/tmp/brinefen");
        var name = "test-frame-" + Guid.NewGuid().ToString("N");
        var factory = new JsonMessageFactory();
        using var server = new NamedPipeServer<CliMessageTypes>(name, Log.Logger, factory, new IpcSettingsLinux());
        var received = new TaskCompletionSource<IMessageBase<CliMessageTypes>>();
        server.MessageReceived += (_, m) => received.TrySetResult(m);
        Assert.True(server.Initialize());
        using var client = new NamedPipeClient<CliMessageTypes>(name, Log.Logger, factory, new IpcSettingsLinux());
        Assert.True(client.Initialize());

        var sent = factory.CreateMessage(CliMessageTypes.LogActivity, new LogActivity { Message = "hello" });
        await client.SendMessage(sent);
        var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(CliMessageTypes.LogActivity, message.Type);
        Assert.Equal(sent.MessageId, message.MessageId);
        Assert.Equal("hello", message.To<LogActivity>().Message);
    }
}

/*
 * Tests the multi-user named pipe server's broadcast when one user's pipe stalls and another user
 * disconnects during the send. The server keeps one pipe per user, named by the base name plus the
 * user id. A raw client connects to user 1 and never reads, while a NamedPipeClient connects as
 * user 2. An 8 MB broadcast then stays pending on user 1. User 2 leaves and reconnects to its
 * reopened pipe, and the send may finish only after user 1's client is disposed.
 */
using System.IO.Pipes;
using Agent.Common.Configuration;
using Brinefen.Agent.DataModels.Contracts.Application;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using Brinefen.Agent.IPC.NamedPipe;
using Brinefen.Agent.IPC.NamedPipe.Json;
using Serilog;
using Xunit;

namespace Brinefen.Agent.Tests;

public class NamedPipeTests
{
    /// <summary>User 1 does not read, so the broadcast waits on its pipe while user 2 leaves and its pipe is reopened.</summary>
    [Fact]
    public async Task BroadcastGoesOnWhenAUserDisconnectsMidSend()
    {
        var name = "test-" + Guid.NewGuid().ToString("N");
        // The pipes live under this folder, as the raw client's path shows, so the folder must
        // exist before the server initialises.
        Directory.CreateDirectory("/tmp/brinefen");
        var server = new MultiUserNamedPipeServer<CliMessageTypes>(name, Log.Logger,
            n => new NamedPipeServer<CliMessageTypes>(n, Log.Logger, new JsonMessageFactory(), new IpcSettingsLinux()));
        var connected = new SemaphoreSlim(0);
        server.Connected += (_, _) => connected.Release();
        var left = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        server.UserDisconnected += (_, _) => left.TrySetResult();
        await server.Initialize([new UserInfo("a", 1), new UserInfo("b", 2)]);
        var silent = new NamedPipeClientStream(".", $"/tmp/brinefen/{name}.1", PipeDirection.InOut, PipeOptions.Asynchronous);
        silent.Connect(1000);
        var leaving = new NamedPipeClient<CliMessageTypes>($"{name}.2", Log.Logger, new JsonMessageFactory(), new IpcSettingsLinux());
        leaving.Initialize();
        // Connected fires once per user, so two releases must arrive before the broadcast starts.
        Assert.True(await connected.WaitAsync(5000) && await connected.WaitAsync(5000));

        // This call is not awaited: 8 million characters are far more than a pipe buffers, so the
        // send stays pending on the client that never reads.
        var send = server.SendMessageSafe(CliMessageTypes.DisplayAlert, new string('x', 8_000_000));
        leaving.Dispose();
        await left.Task.WaitAsync(TimeSpan.FromSeconds(5));
        using var back = new NamedPipeClient<CliMessageTypes>($"{name}.2", Log.Logger, new JsonMessageFactory(), new IpcSettingsLinux());
        Assert.True(back.Initialize() && await connected.WaitAsync(5000));
        // The broadcast is still held by user 1, which shows that user 2 disconnected and
        // reconnected while the send was in flight.
        Assert.False(send.IsCompleted);
        // Disposing the silent client breaks user 1's pipe and lets the pending send end; awaiting
        // it checks that it ends without throwing.
        silent.Dispose();
        await send;
    }
}

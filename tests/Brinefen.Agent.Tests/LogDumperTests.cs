/*
 * Writes a past day's log file under the agent's logs folder and runs DumpLogs with a 40-character
 * chunk size. It checks that the "log" fields of the posted bodies, joined in call order, rebuild
 * the file exactly, and that the file is deleted afterwards.
 */
using System.Text.Json;
using Brinefen.Agent.DataModels.Interfaces.LogDumper;
using Brinefen.Agent.Services.LogDumper.Services;
using Xunit;

namespace Brinefen.Agent.Tests;

/// <summary>The log dumper as the program joins it, posting to the agent's HttpTest.</summary>
public class LogDumperTests
{
    [Fact]
    public async Task PastDayFileIsSentWholeInChunksEvenWhereAChunkHoldsNoStampedLine()
    {
        using var agent = new TestAgent();
        agent.Http.RespondWith("");
        // The first 40 characters are all stack-trace text (the two trace lines come to 24 + 27 =
        // 51 characters), so the first chunk holds no timestamped line.
        agent.Resolve<ILogDumperConfigService>().ChunkSizeForLogDump = 40;
        // The stamp in the file name places the file in a past day, which makes it eligible for
        // dumping.
        var file = Path.Combine(Directory.CreateDirectory(agent.Environment.LogsPath).FullName, "agent20200101.log");
        const string content = "   at Some.Trace.Line()\n   at Another.Trace.Line()\n2020-01-01 10:00:00.000 [INF] later line\n";
        File.WriteAllText(file, content);

        await agent.Resolve<ILogDumperService>().DumpLogs();

        var sent = agent.Http.CallLog.Select(c => JsonDocument.Parse(c.RequestBody).RootElement.GetProperty("log").GetString());
        Assert.Equal(content, string.Concat(sent));
        // The file is removed once all of its chunks have been posted.
        Assert.False(File.Exists(file));
    }
}

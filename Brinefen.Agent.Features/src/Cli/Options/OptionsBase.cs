/*
 * Shared base for the command verbs: it keeps the verb name, defaults RequiresRoot to false for
 * subclasses to override, and prints results. Each subclass sends its request in HandleAsync and
 * passes the reply to LogResult.
 */
using System.Text.Json;
using System.Threading.Tasks;
using Brinefen.Agent.DataModels.Interfaces.Cli;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;

namespace Brinefen.Agent.Features.Cli.Options;

public abstract class OptionsBase : ICliOption
{
    public OptionsBase(string verb)
    {
        Verb = verb;
    }

    public string Verb { get; }
    public virtual bool RequiresRoot => false; // default condition

    public abstract Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient);

    protected void LogResult(string verb, ICliResult result)
    {
        var resultString = result.Success ? "success" : "failure";
        System.Console.WriteLine($"({verb}): {resultString}");
    }

    protected void LogResult<T>(string verb, CliResult<T> result)
    {
        // Prints the payload as JSON on its own line, then falls through to the plain "(verb):
        // success" or "(verb): failure" line.
        System.Console.WriteLine(JsonSerializer.Serialize(result.Payload));
        LogResult(verb, (ICliResult)result);
    }
}

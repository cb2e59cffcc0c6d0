/*
 * Defines the set-asset-field command, which sends a custom field name and value to the agent over
 * the named pipe and prints success or failure from the reply.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using CliResult = Brinefen.Agent.Features.Cli.Contracts.CliResult;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText =
    "This can write to your Asset Custom Fields. Use it to store adhoc information that isn't currently surfaced")]
public class SetAssetField : OptionsBase
{
    public const string Verb = "set-asset-field";
    public SetAssetField() : base(Verb)
    {
    }

    [Option("name", Required = true)]
    public string Name { get; set; }

    /// <summary>
    /// The value is sent as a string with no conversion here, whatever type the field has
    /// elsewhere.
    /// </summary>
    [Option("value", Required = true)]
    public string Value { get; set; }

    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        var response = await pipeClient.SendMessageAndWaitResponse<CliResult>(CliMessageTypes.SetAssetField, this);
        LogResult(Verb, response);
    }
}

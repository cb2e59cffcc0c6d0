/*
 * Defines the get-screen-capture command, which sends the target file path to the agent and prints
 * whether the capture succeeded; this class does not write the file itself.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using CliResult = Brinefen.Agent.Features.Cli.Contracts.CliResult;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText =
    "This saves a screenshot of the desktop to whatever file you specify")]
public class GetScreenCapture : OptionsBase
{
    public const string Verb = "get-screen-capture";
    public GetScreenCapture() : base(Verb)
    {
    }

    /// <summary>
    /// On the command line the option is full-file-name, but the property sent with the message is
    /// FileName.
    /// </summary>
    [Option("full-file-name", Required = true)]
    public string FileName { get; set; }

    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        var response = await pipeClient.SendMessageAndWaitResponse<CliResult>(CliMessageTypes.GetScreenCapture, this);
        LogResult(Verb, response);
    }
}

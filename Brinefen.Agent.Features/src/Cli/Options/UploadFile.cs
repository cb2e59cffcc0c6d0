/*
 * Defines the upload-file command-line verb with a required file-path option. Handling sends the
 * option object over the named pipe as an UploadFile message, awaits a CliResult reply and passes
 * it to the base class for logging.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts;
using Brinefen.Agent.Features.Cli.Contracts.Messages;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText = "This will upload the file to Brinefen and attach it to the Asset")]
public class UploadFile : OptionsBase
{
    public const string Verb = "upload-file";

    [Option("file-path", Required = true)]
    public string FilePath { get; set; }

    public UploadFile() : base(Verb)
    {
    }

    /// <inheritdoc />
    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        // The option object itself is the payload, so FilePath travels as one of its properties.
        CliResult response = await pipeClient.SendMessageAndWaitResponse<CliResult>(CliMessageTypes.UploadFile, this)
            .ConfigureAwait(false);
        LogResult(Verb, response);
    }
}

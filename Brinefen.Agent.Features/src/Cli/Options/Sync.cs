/*
 * Defines the sync command. It maps the text of --type to a SyncKind and sends only that enum
 * value, not the options object, over the named pipe, allowing up to a five-minute wait for the
 * reply.
 */
using System;
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.SyncEngine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using CliResult = Brinefen.Agent.Features.Cli.Contracts.CliResult;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText =
    "This will start sync process. Available options: force, large, medium, small, tiny")]
public class Sync : OptionsBase
{
    public const string Verb = "sync";
    public Sync() : base(Verb)
    {
    }

    [Option(shortName: 't', longName: "type", Required = true)]
    public string SyncType { get; set; }

    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        // Trimming and lower-casing lets " Large " match "large"; a null SyncType stays null and
        // falls through to the default arm.
        var normalized = SyncType?.Trim().ToLower();
        var kind = normalized switch
        {
            "force" => (SyncKind?)SyncKind.Forced,
            "large" => (SyncKind?)SyncKind.Large,
            "medium" => (SyncKind?)SyncKind.Medium,
            "small" => (SyncKind?)SyncKind.Small,
            "tiny" => (SyncKind?)SyncKind.Tiny,
            _ => null
        };

        // An unknown type never reaches the pipe. The error line and a locally built failed
        // CliResult are printed instead, so the output still ends with "(sync): failure".
        if (kind == null)
        {
            Console.WriteLine($"Invalid sync type '{normalized}'. Valid options are: force, large, medium, small, tiny.");
            LogResult(Verb, new CliResult(false));
            return;
        }

        var response = await pipeClient.SendMessageAndWaitResponse<CliResult>(CliMessageTypes.Sync, kind.Value, timeout: TimeSpan.FromMinutes(5));
        LogResult(Verb, response);
    }
}

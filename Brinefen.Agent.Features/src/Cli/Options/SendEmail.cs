/*
 * Defines the send-email command, which sends a recipient, a subject and a body to the agent over
 * the named pipe in one message and prints whether the agent reported success; this class does not
 * send mail itself.
 */
using System.Threading.Tasks;
using CommandLine;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Features.Cli.Contracts.Messages;
using CliResult = Brinefen.Agent.Features.Cli.Contracts.CliResult;

namespace Brinefen.Agent.Features.Cli.Options;

[Verb(Verb, HelpText =
   "This will send you an email, no SMTP server required")]
public class SendEmail : OptionsBase
{
    public const string Verb = "send-email";
    public SendEmail() : base(Verb)
    {
    }

    /// <summary>
    /// All three options are required, so the parser stops before HandleAsync if any of them is
    /// missing.
    /// </summary>
    [Option("to", Required = true)]
    public string To { get; set; }

    [Option("subject", Required = true)]
    public string Subject { get; set; }

    [Option("body", Required = true)]
    public string Body { get; set; }

    public override async Task HandleAsync(INamedPipeClient<CliMessageTypes> pipeClient)
    {
        var response = await pipeClient.SendMessageAndWaitResponse<CliResult>(CliMessageTypes.SendEmail, this);
        LogResult(Verb, response);
    }
}

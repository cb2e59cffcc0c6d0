/*
 * The nullable flags let each permission be true, false or left unset.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class Permissions
{
    public bool? FullDiskAccess { get; set; }
    public bool? ScreenRecord { get; set; }
}

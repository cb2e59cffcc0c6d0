/*
 * Two sync sizes: by declaration order, Large is 0 and Small is 1.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public enum SyncType
{
    Large,
    Small
}

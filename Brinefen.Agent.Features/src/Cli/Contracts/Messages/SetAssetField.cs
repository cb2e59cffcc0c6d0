/*
 * Data carrier pairing an asset field name with a string value.
 */
namespace Brinefen.Agent.Features.Cli.Contracts.Messages;

public class SetAssetField
{
    public string Name { get; set; }
    public string Value { get; set; }
}

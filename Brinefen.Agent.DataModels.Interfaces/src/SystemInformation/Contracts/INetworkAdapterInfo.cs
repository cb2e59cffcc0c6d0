/*
 * Adapter fields used here: the gateway address and whether this is the primary adapter.
 */
namespace Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

public interface INetworkAdapterInfo
{
    string Gateway { get; }
    bool IsPrimary { get; }
}

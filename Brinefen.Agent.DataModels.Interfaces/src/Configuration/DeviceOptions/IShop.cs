/*
 * The shop section of device options, exposing only its subdomain.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IShop
{
    string SubDomain { get; }
}

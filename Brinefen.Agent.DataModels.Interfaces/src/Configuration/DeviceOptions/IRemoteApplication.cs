/*
 * A remote application together with the policy for its request form.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IRemoteApplication
{
    IContactFormPolicy RequestFormPolicy { get; set; }
}

/*
 * A contact form policy that carries its default error message.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

public interface IContactFormPolicy
{
    IErrorMessage DefaultError { get; set; }
}

/*
 * Holds the computer's UUID as a nullable, writable string.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Setup;

public interface IComputerUuidService
{
    string? Uuid { get; set; }
}

/*
 * Typed form of IConsumeContext used by the typed Subscribe overload; it adds no members.
 */
namespace Brinefen.Agent.DataModels.Interfaces.ServiceAbstractions;

public interface IConsumeContext<T> : IConsumeContext where T : class
{
}

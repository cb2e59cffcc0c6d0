/*
 * Declares a lookup that returns the dependency manager for a given OS type.
 */
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Agent.Common.Services.DependencyManagers;

public interface IDependencyManagerResolver
{
    IDependencyManager Resolve(OsType osType);
}

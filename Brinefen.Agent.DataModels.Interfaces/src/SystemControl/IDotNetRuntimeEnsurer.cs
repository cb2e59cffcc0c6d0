/*
 * Makes sure a .NET runtime of the given major version is installed for the OS type, and reports
 * success or failure as a CSharpFunctionalExtensions IResult.
 */
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;
using CSharpFunctionalExtensions;

namespace Brinefen.Agent.DataModels.Interfaces.SystemControl;

public interface IDotNetRuntimeEnsurer
{
    Task<IResult> EnsureDotNetRuntimeInstalledAsync(OsType osType, int majorVersion, CancellationToken cancellationToken = default);
}

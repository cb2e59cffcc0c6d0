/*
 * Reads the installed version from the platform's default Velopack locator and reparses it as a
 * NuGet SemanticVersion, returning null when the locator reports none.
 */
using NuGet.Versioning;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Velopack.Locators;

namespace Agent.Common.Services;

public class AgentVersionProvider : IAgentVersionProvider
{
    public SemanticVersion? GetCurrentAgentVersion()
    {
        var version = VelopackLocator.CreateDefaultForPlatform(null).CurrentlyInstalledVersion;
        return version is null ? null : SemanticVersion.Parse(version.ToString());
    }
}

using NuGet.Versioning;

namespace Brinefen.Agent.DataModels.Interfaces.Configuration;

public interface IAgentVersionProvider
{
    /// <summary>Null when no installed version can be found.</summary>
    SemanticVersion? GetCurrentAgentVersion();
}

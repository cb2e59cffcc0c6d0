using Brinefen.Agent.DataModels.Interfaces.Application;

namespace Brinefen.Agent.DataModels.Interfaces.Processes;

public interface IUserService
{
    /// <summary>The user of the most recently started valid session; null when none.</summary>
    IUserInfo? GetCurrentLoggedInUser();
}

using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation;

namespace Agent.Common.Services;

/// <summary>
/// Linux permission states: full disk access is whether the service runs as root, screen recording
/// is whether a logged-in desktop session was found.
/// </summary>
public class PermissionsService(IUserService userService) : IPermissionsService
{
    public Task<bool?> IsFullDiskAccessGranted() => Task.FromResult<bool?>(UserHelper.GetUid() == 0);

    public Task<bool?> IsScreenRecordingGranted() => Task.FromResult<bool?>(userService.GetCurrentLoggedInUser() != null);
}

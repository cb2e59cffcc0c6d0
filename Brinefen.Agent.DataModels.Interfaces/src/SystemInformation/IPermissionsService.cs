namespace Brinefen.Agent.DataModels.Interfaces.SystemInformation;

/// <summary>Null means the permission state is unknown.</summary>
public interface IPermissionsService
{
    Task<bool?> IsFullDiskAccessGranted();
    Task<bool?> IsScreenRecordingGranted();
}

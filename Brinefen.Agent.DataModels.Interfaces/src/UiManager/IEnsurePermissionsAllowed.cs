/*
 * Holds the writable outcome of a permissions check, typed as EnsureScreenRecordAllowedResult.
 */
namespace Brinefen.Agent.DataModels.Interfaces.UiManager;

public interface IEnsurePermissionsAllowed
{
    EnsureScreenRecordAllowedResult Result { get; set; }
}

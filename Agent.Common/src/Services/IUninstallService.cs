/*
 * Declares an asynchronous uninstall call with active-check and force flags, both off by default.
 */
namespace Agent.Common.Services;

public interface IUninstallService
{
    Task Invoke(bool checkIfActive = false, bool force = false);
}

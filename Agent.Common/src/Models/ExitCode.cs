/*
 * Names process exit codes as hexadecimal values, with zero reserved for Success.
 */
namespace Agent.Common.Models;

public enum ExitCode
{
    Success = 0,
    NoOptions = 0x0a,
    RootPrivilegeRequired = 0x14,
    AlreadyInstalled = 0x1e,
    FailedDownloadAppImage = 0x1f,
    RegistrationFailed = 0x20,
    InstallationFailed = 0x21,
    InstallTokenMissing = 0x22,
    UninstallationFailed = 0x28,
    CtrlC = 0x82
}

/*
 * Plain state record for the remote access client. It covers the current password and its masked
 * form, send status, creation time and lifetime, installer paths, failure counters for install and
 * download, the installed flag, and several codes and ids.
 */
using System;
using Brinefen.Agent.DataModels.Interfaces.Splashtop;

namespace Brinefen.Agent.DataModels.Contracts.Splashtop;

public class SplashtopState : ISplashtopState{
	public string Password{ get; set; } = string.Empty;
	public string MaskedPassword{ get; set; } = string.Empty;
	public bool PasswordIsSent{ get; set; }
	/// <summary>
	/// Null until a creation time is recorded.
	/// </summary>
	public DateTime? PasswordCreatedAt{ get; set; }
	/// <summary>
	/// Lifetime in seconds. It is 0 until assigned.
	/// </summary>
	public int PasswordTtlSeconds{ get; set; }
	/// <summary>
	/// Starts at DateTime.MinValue, so any real send time compares as later.
	/// </summary>
	public DateTime LastPasswordSentAt{ get; set; } = DateTime.MinValue;
	public string InstallerFilePath{ get; set; } = string.Empty;
	public string InstallerFilePathScript{ get; set; } = string.Empty;
	/// <summary>
	/// Counters start at 0. Nothing here caps them or resets them.
	/// </summary>
	public int FailedInstallerAttempts{ get; set; }
	public DateTime? LastFailedInstallAttemptAt{ get; set; }
	public bool IsInstalled{ get; set; }
	public int FailedDownloadAttempts{ get; set; }
	public string RmmCode{ get; set; } = string.Empty;
	public string DeployCode{ get; set; } = string.Empty;
	public string SplashtopUuid{ get; set; } = string.Empty;
	public bool RmmPermissionReq{ get; set; }
}

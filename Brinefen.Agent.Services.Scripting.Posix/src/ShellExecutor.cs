/*
 * Runs a shell script file either as the currently logged-in user or as the agent's own account,
 * through the injected process service. For user runs it looks up the logged-in user, returns a
 * failed result if there is none, and hands ownership of the file to that user. In both cases it
 * then marks the file executable and runs it with a timeout in whole seconds, defaulting to 30.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using Brinefen.Agent.DataModels.Contracts.Processes;
using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.Scripting;

namespace Brinefen.Agent.Services.Scripting.Posix;

public class ShellExecutor : IScriptExecutor
{
    private const string ErrorNoUserToRunAs = "This script failed to run because it was run as the logged in user, and no user is currently logged in.";
    private readonly ILogger _logger;
    private readonly IPosixProcessService _processService;
    private readonly IUserService _userService;
    /// <summary>
    /// Also serves as the timeout for the chmod step.
    /// </summary>
    private readonly TimeSpan _defaultMaxDuration = TimeSpan.FromSeconds(30);

    public ShellExecutor(ILogger logger,
        IPosixProcessService processService,
        IUserService userService)
    {
        _logger = logger;
        _processService = processService;
        _userService = userService;
    }
    public ScriptType Type => ScriptType.Bash;

    public async Task<IProcessResult> ExecuteAsync(IScriptExecutionArgs args)
    {
        _logger.Information("Begin script {scriptTitle} execution", args.Title);
        if (args.AsUser == RunAsOption.User)
        {
            var user = _userService.GetCurrentLoggedInUser();
            // A missing user and an empty user name both fail before the file is touched.
            if (user == null || string.IsNullOrEmpty(user.UserName))
            {
                return ProcessResult.CreateFailed(ErrorNoUserToRunAs);
            }
            
            SetScriptFileExecutable(args.Path, user.UserName);
            // The cast truncates, so 1.9 seconds becomes 1.
            return await _processService.ExecuteCommandAsUserAsync(args.Path, string.Empty, user.UserName,
                (int) (args.MaxDuration ?? _defaultMaxDuration).TotalSeconds);
        }
        else
        {
            // An empty user name skips chown, so the file keeps its current owner.
            SetScriptFileExecutable(args.Path, string.Empty);   
            return await _processService.ExecuteCommandAsync(args.Path, string.Empty,
                (int) (args.MaxDuration ?? _defaultMaxDuration).TotalSeconds);
        }
    }

    private void SetScriptFileExecutable(string path, string runAsUser)
    {
        if (!string.IsNullOrWhiteSpace(runAsUser))
        {
            _processService.ExecuteCommand("chown", runAsUser + " \"" + path + "\"", 10);
        }
        // Mode 500 gives the owner read and execute only, and group and others nothing.
        _processService.ExecuteHiddenApp(_defaultMaxDuration, "chmod", "500 \"" + path + "\"");
        _logger.Information("Script file {path} made executable", path);
    }
}

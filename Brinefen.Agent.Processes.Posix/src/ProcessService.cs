using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brinefen.Agent.DataModels.Interfaces.Processes;

namespace Brinefen.Agent.Processes.Posix
{
    public sealed class ProcessService : ProcessServiceBase, IPosixProcessService
    {
        /// <summary>
        /// Override to define which processes should never be force-killed.
        /// Critical daemons are those whose termination would disrupt system operation.
        /// </summary>
        protected override bool IsCriticalProcess(Process process, out string name)
        {
            name = null;
            try
            {
                // A null or empty name falls into the critical arm below, so a process whose name
                // cannot be read is never treated as killable.
                name = process.ProcessName?.ToLowerInvariant();
                return name switch
                {
                    "init" or "systemd" or "kthreadd" or "ksoftirqd" or
                    "rcu_sched" or "login" or "udevd" or "dbus-daemon" or "" or null => true,

                    _ => false
                };
            }
            catch
            {
                // If unreadable, assume critical to avoid destabilizing system
            }
            // Reached only when reading the name throws; failing closed keeps unknown processes
            // off the force-kill path.
            return true;
        }

        /// <summary>
        /// Return processes whose full executable path matches the provided one.
        /// Uses process name to narrow candidates, then filters on MainModule.FileName.
        /// </summary>
        protected override IEnumerable<Process> GetProcessesByPath(string fullPath)
        {
            // Only the file name narrows candidates; two binaries with the same name in different
            // directories are told apart by the MainModule check below.
            string exeName = Path.GetFileNameWithoutExtension(fullPath);
            foreach (var p in Process.GetProcessesByName(exeName))
            {
                var keep = false;
                try
                {
                    string modulePath = p.MainModule?.FileName;
                    // A null module path never matches, so processes without a readable main
                    // module are dropped.
                    keep = fullPath.Equals(modulePath, StringComparison.OrdinalIgnoreCase);
                    
                }
                catch
                {
                    // Expected for system processes and some protected processes.
                }
                finally
                {
                    // Every process that is not returned is disposed here, including those whose
                    // module could not be read; processes that are yielded belong to the caller,
                    // who must dispose them.
                    if (!keep)
                    {
                        p.Dispose();
                    }
                }

                if (keep)
                {
                    yield return p;
                }
            }
        }

        /// <summary>
        /// Blocking exec. The command is used as-is (no path munging on POSIX).
        /// </summary>
        public IProcessResult ExecuteCommand(string command, string arguments, int timeoutSeconds = 10)
        {
            return ExecuteHiddenApp(TimeSpan.FromSeconds(timeoutSeconds), command, arguments, false, LocaleEnv);
        }

        public  IProcessResult ExecuteCommand(string command, string arguments, Dictionary<string, string> envVariables, int timeoutSeconds = 10)
        {
            // TryAdd keeps a caller-supplied LC_ALL, so the English locale is only a default here;
            // note that it writes into the caller's dictionary.
            envVariables.TryAdd(LocaleEnvKey, LocaleEnv[LocaleEnvKey]);
            return ExecuteHiddenApp(TimeSpan.FromSeconds(timeoutSeconds), command, arguments, false, envVariables);
            
        }

        public Task<IProcessResult> ExecuteCommandAsync(string command, string arguments, int timeoutSeconds = 10, CancellationToken cancellationToken = default)
        {
            // The token only stops the task before it starts; a command already running ends by
            // its timeout, not by cancellation.
            return Task.Run(() => ExecuteCommand(command, arguments, timeoutSeconds), cancellationToken);
        }

        public Task<IProcessResult> ExecuteCommandAsync(string command, string arguments, Dictionary<string, string> envVariables, int timeoutSeconds = 10, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => ExecuteCommand(command, arguments, envVariables, timeoutSeconds), cancellationToken);
        }

        /// <summary>
        /// Execute as the given user: directly when it is the current user,
        /// otherwise through sudo.
        /// </summary>
        public IProcessResult ExecuteCommandAsUser(string command, string arguments, string userName, int timeoutSeconds = 10)
        {
            // Matching the current user skips sudo entirely, so no password prompt or sudoers rule
            // is involved.
            if (string.Equals(System.Environment.UserName, userName, StringComparison.Ordinal))
            {
                return ExecuteCommand(command, arguments, timeoutSeconds);
            }

            // Double quotes are stripped from the name so it cannot close the quoting; a null name
            // becomes an empty quoted string.
            string quotedUser = "\"" + userName?.Replace("\"", string.Empty) + "\"";

            // The "--" stops sudo from reading the command or its arguments as its own options. The
            // command is quoted, so a path with a space stays one argument.
            string sudoArgs = string.IsNullOrEmpty(arguments)
                ? $"-u {quotedUser} -- \"{command}\""
                : $"-u {quotedUser} -- \"{command}\" {arguments}";

            return ExecuteHiddenApp(TimeSpan.FromSeconds(timeoutSeconds), "/usr/bin/sudo", sudoArgs, false, LocaleEnv);
        }

        public Task<IProcessResult> ExecuteCommandAsUserAsync(string command, string arguments, string userName, int timeoutSeconds = 10, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => ExecuteCommandAsUser(command, arguments, userName, timeoutSeconds), cancellationToken);
        }

        const string LocaleEnvKey = "LC_ALL";
        static readonly Dictionary<string, string> LocaleEnv = new Dictionary<string, string>
        {
            [LocaleEnvKey] = "en_US.UTF-8"
        };

    }
}

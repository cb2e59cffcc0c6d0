/*
 * Runs external programs with no window and redirected standard streams, and finds or kills
 * processes. Every ExecuteHiddenApp overload leads to the one taking info plus two callbacks. That
 * method wires the line events, starts the process and waits up to the timeout, killing the
 * process if it is still running. It then waits for both streams to report their end before
 * returning a result. StartHiddenApp instead returns the running process and feeds its streams
 * through ReadToTheEndWithoutWaitingForNewLine. Every kill path goes through
 * KillProcessTreeInternal, which leaves pid 0, the current process and processes flagged by the
 * subclass's IsCriticalProcess alone.
 */
using System.Diagnostics;
using CSharpFunctionalExtensions;
using Serilog;
using Brinefen.Agent.DataModels.Contracts.Processes;
using Brinefen.Agent.DataModels.Interfaces.Processes;

namespace Brinefen.Agent.Processes;

public abstract class ProcessServiceBase : IProcessService
{
    public IProcessResult ExecuteHiddenApp(TimeSpan timeout, string filePath, string arguments, bool includeErrorToOutput = false, Dictionary<string, string> envVariables = null)
    {
        return ExecuteHiddenApp(new ExecuteHiddenAppInfo(filePath)
        {
            Timeout = timeout,
            Arguments = arguments,
            Environment = envVariables,
            IncludeErrorToOutput = includeErrorToOutput,
            OutputSizeLimit = 0
        });
    }

    /// <summary>
    /// Collects output lines into a builder and copies the built text onto the result after the run
    /// has fully finished, including on a failed or timed-out run.
    /// </summary>
    public IProcessResult ExecuteHiddenApp(IExecuteHiddenAppInfo info)
    {
        if (info == null)
        {
            throw new ArgumentNullException(nameof(info));
        }

        var output = new ProcessOutputBuilder(info.OutputSizeLimit);

        // Error lines reach the builder only when IncludeErrorToOutput is set. Otherwise they are
        // dropped.
        IProcessResult processResult = ExecuteHiddenApp(info, s => output.AddOutput(s), s =>
        {
            if (info.IncludeErrorToOutput)
            {
                output.AddError(s);
            }
        });

        processResult.Output = output.GetOutput();

        return processResult;
    }

    public IProcessResult ExecuteHiddenApp(IExecuteHiddenAppInfo info, Action<string> outputAction, Action<string> errorAction)
    {
        if (info == null)
        {
            throw new ArgumentNullException(nameof(info));
        }

        if (outputAction == null)
        {
            throw new ArgumentNullException(nameof(outputAction));
        }

        if (errorAction == null)
        {
            throw new ArgumentNullException(nameof(errorAction));
        }

        // Declared outside the try so the finally block can dispose whatever was created, even if
        // a later step throws.
        AutoResetEvent outputWaitHandle = null;
        AutoResetEvent errorWaitHandle = null;

        Process process = null;
        try
        {
            outputWaitHandle = new AutoResetEvent(false);
            errorWaitHandle = new AutoResetEvent(false);

            process = CreateHiddenProcess(info.FilePath, info.Arguments, info.WorkingDirectory, info.Environment);

            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;

            process.OutputDataReceived += (_, args) =>
            {
                try
                {
                    // A null Data value is the end-of-stream marker for asynchronous reading.
                    // Setting the handle tells WaitByTimeout that every output line has been
                    // delivered.
                    if (args.Data == null)
                    {
                        outputWaitHandle.Set();
                    }
                    else
                    {
                        outputAction(args.Data);
                    }
                }
                catch (Exception exception)
                {
                    // A throwing callback is logged and not rethrown, so the event source keeps
                    // running and later lines still raise events.
                    Log.Error(exception, "Output string received.");
                }
            };

            process.ErrorDataReceived += (_, args) =>
            {
                try
                {
                    if (args.Data == null)
                    {
                        errorWaitHandle.Set();
                    }
                    else
                    {
                        errorAction(args.Data);
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Error string received.");
                }
            };

            // A false result is only logged, and the following steps still run.
            if (!process.Start())
            {
                Log.Debug("Failed to start {0}", info.FilePath);
            }

            // Asynchronous reading can only begin after Start, and the handlers must already be
            // attached so no early line is missed.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // The timeout becomes milliseconds: 90 seconds gives 90000. Timeout.InfiniteTimeSpan
            // gives -1, which waits without limit.
            if (process.WaitForExit((int)info.Timeout.TotalMilliseconds))
            {
                // The exit can come before the last lines are raised, so this waits for both end
                // markers before the caller reads the collected output.
                WaitByTimeout(outputWaitHandle, errorWaitHandle);
                return ProcessResult.CreateCompleted(process.ExitCode);
            }

            // The kill result is ignored. The streams are still drained, up to 30 seconds each,
            // before the failure is returned.
            KillProcessTree(process);
            WaitByTimeout(outputWaitHandle, errorWaitHandle);
            return ProcessResult.CreateFailed($"Timed out ({info.Timeout}).");
        }
        catch (Exception exception)
        {
            // Any exception here, such as a start failure, becomes a failed result instead of
            // propagating. Only the null-argument checks above throw to the caller.
            Log.Error(exception, $"Error of executing '{info.FilePath} {info.Arguments}'");
            return ProcessResult.CreateFailed($"Error of executing '{info.FilePath} {info.Arguments}': {exception.Message}");
        }
        finally
        {
            outputWaitHandle?.Dispose();
            errorWaitHandle?.Dispose();
            process?.Dispose();
        }
    }

    public IProcessResult ExecuteHiddenApp(TimeSpan timeout, string filePath, string arguments, Action<string> outputAction, Action<string> errorAction, Dictionary<string, string> envVariables = null)
    {
        // A null working directory makes CreateHiddenProcess use the executable's own directory.
        return ExecuteHiddenApp(timeout, filePath, arguments, null, outputAction, errorAction, envVariables);
    }

    public IProcessResult ExecuteHiddenApp(TimeSpan timeout, string filePath, string arguments, string workingDirectory, Action<string> outputAction, Action<string> errorAction, Dictionary<string, string> envVariables = null)
    {
        return ExecuteHiddenApp(new ExecuteHiddenAppInfo(filePath)
        {
            Timeout = timeout,
            Arguments = arguments,
            Environment = envVariables,
            WorkingDirectory = workingDirectory,
            OutputSizeLimit = 0
        }, outputAction, errorAction);
    }

    /// <summary>
    /// Returns the started process without waiting or disposing it, so the caller owns it. Lines
    /// reach the callbacks while the process runs.
    /// </summary>
    public Process StartHiddenApp(string filePath, string arguments, string workingDirectory, Action<string> outputAction, Action<string> errorAction, Dictionary<string, string> envVariables = null)
    {
        Process process = CreateHiddenProcess(filePath, arguments, workingDirectory, envVariables);

        process.StartInfo.RedirectStandardInput = true;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.RedirectStandardError = true;

        if (!process.Start())
        {
            Log.Debug("Failed to start {0}", filePath);
        }

        // The returned reading tasks are not awaited. They keep running in the background until
        // each stream ends.
        process.StandardOutput.ReadToTheEndWithoutWaitingForNewLine("StandardOutput", outputAction);
        process.StandardError.ReadToTheEndWithoutWaitingForNewLine("StandardError", errorAction);

        return process;
    }

    /// <summary>
    /// Start the process without waiting for it to finish
    /// </summary>
    public void ExecuteAppWithoutWaitingForFinish(string filePath, string arguments, string workingDirectory)
    {
        // Start can return null when no new process is created. Disposing only releases the
        // handle, and the started program keeps running.
        Process.Start(new ProcessStartInfo
        {
            WorkingDirectory = workingDirectory,
            WindowStyle = ProcessWindowStyle.Hidden,
            Arguments = arguments,
            CreateNoWindow = true,
            FileName = filePath
        })?.Dispose();
    }

    /// <summary>
    /// Result.Try turns a lookup exception into a failed result instead of throwing.
    /// </summary>
    public IResult<bool> IsProcessRunning(string processName)
    {
        // Count visits every match, so each one is disposed.
        return Result.Try(() => Process.GetProcessesByName(processName).Count(process =>
        {
            process.Dispose();
            return true;
        }) > 0);
    }

    /// <summary>
    /// Wait for finish output and error outputs
    /// </summary>
    private void WaitByTimeout(AutoResetEvent outputWaitHandle, AutoResetEvent errorWaitHandle)
    {
        // The two waits run one after the other, so the worst case is about 60 seconds. A timeout
        // is logged but does not fail the run.
        var timeout = TimeSpan.FromSeconds(30);
        bool wasOutputDone = outputWaitHandle.WaitOne(timeout);
        bool wasErrorDone = errorWaitHandle.WaitOne(timeout);

        if (!wasOutputDone || !wasErrorDone)
        {
            Log.Error($"Timeout waiting stdout/stderr (stdout: {wasOutputDone}, stderr: {wasErrorDone})");
        }
    }

    /// <summary>
    /// UseShellExecute must be false for stream redirection and for the EnvironmentVariables
    /// changes to apply. Each supplied entry overrides an inherited variable with the same key.
    /// </summary>
    private Process CreateHiddenProcess(string filePath, string arguments, string workingDirectory, Dictionary<string, string> envVariables = null)
    {
        var process = new Process
        {
            StartInfo =
            {
                FileName = filePath,
                Arguments = arguments ?? string.Empty,
                WorkingDirectory = workingDirectory ?? GetWorkingDirectory(filePath),
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                ErrorDialog = false,
                CreateNoWindow = true
            }
        };

        if (envVariables is not null)
        {
            foreach (var env in envVariables)
            {
                process.StartInfo.EnvironmentVariables[env.Key] = env.Value;
            }
        }

        return process;
    }

    /// <summary>
    /// Derives the directory from the executable path, for example a file in a tools folder gives
    /// that folder. A null directory, such as for a root path, or an exception falls back to the
    /// temp directory.
    /// </summary>
    private string GetWorkingDirectory(string filePath)
    {
        try
        {
            string directory = Path.GetDirectoryName(filePath);
            if (directory is null)
            {
                directory = Path.GetTempPath();
                Log.Error("Error (NRE) getting working directory from '" + filePath + "', temp directory is used: " + directory);
            }

            return directory;
        }
        catch (Exception ex)
        {
            string directory = Path.GetTempPath();
            Log.Error(ex, "Error getting working directory from '" + filePath + "', temp directory is used: " + directory);
            return directory;
        }
    }

    /// <summary>
    /// Same disposing count as IsProcessRunning, over the subclass's path lookup.
    /// </summary>
    public IResult<bool> IsProcessRunningByPath(string fullPath)
    {
        return Result.Try(() => GetProcessesByPath(fullPath).Count(process =>
        {
            process.Dispose();
            return true;
        }) > 0);
    }

    /// <summary>
    /// Every matched process is disposed by its using block, even when skipped with continue.
    /// Failures are gathered so one failure does not stop the others, then thrown together and
    /// turned into a failed result.
    /// </summary>
    public IResult KillProcessByPath(string fullPath)
    {
        return Result.Try(() =>
        {
            var exceptions = new List<Exception>();
            foreach (Process process in GetProcessesByPath(fullPath))
            {
                using (process)
                {
                    try
                    {
                        if (IsCriticalProcess(process, out string name))
                        {
                            Log.Error("Attempted to terminate critical system process '{name}'!", name);
                            continue;
                        }

                        // The object is passed in, so KillProcessTreeInternal does not dispose it;
                        // the using block here does.
                        KillProcessTreeInternal(process.Id, process);
                    }
                    catch (Exception exception)
                    {
                        exceptions.Add(exception);
                    }
                }
            }

            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }
        });
    }

    /// <summary>
    /// Kills the given process unless it is a critical system process.
    /// </summary>
    /// <param name="process">The process to kill.</param>
    public IResult KillProcessTree(Process process)
    {
        // The caller keeps ownership of the process. It is not disposed here.
        return Result.Try(() =>
        {
            var exceptions = new List<Exception>();
            try
            {
                KillProcessTreeInternal(process.Id, process);
            }
            catch (Exception exception)
            {
                exceptions.Add(exception);
            }

            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }
        });
    }

    /// <summary>
    /// Kills the process with the given id unless it is a critical system process.
    /// </summary>
    /// <param name="pid">ProcessId of kill process.</param>
    public IResult KillProcessTree(int pid)
    {
        return Result.Try(() =>
        {
            var exceptions = new List<Exception>();
            try
            {
                KillProcessTreeInternal(pid, null);
            }
            catch (Exception exception)
            {
                exceptions.Add(exception);
            }

            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }
        });
    }

    public int GetCurrentProcessId()
    {
        using var process = Process.GetCurrentProcess();
        return process.Id;
    }

    /// <summary>
    /// Skips pid 0 and the current process. When only a pid is given, it looks the process up and
    /// disposes that lookup object afterwards.
    /// </summary>
    private void KillProcessTreeInternal(int pid, Process process)
    {
        if (pid == 0)
        {
            return;
        }

        if (pid == GetCurrentProcessId())
        {
            return;
        }

        // True only when this method obtains the process itself, and so must dispose it.
        bool isProcessCreated = process == null;

        try
        {
            if (process == null)
            {
                process = Process.GetProcessById(pid);
            }

            if (IsCriticalProcess(process, out string name))
            {
                Log.Error("Attempted to terminate critical system process '{name}'!", name);
                return;
            }

            // Plain Kill with no arguments ends only this process.
            if (!process.HasExited)
            {
                process.Kill();
            }
            else
            {
                Log.Debug("The process {pid} has already exited.", pid);
            }
        }
        catch (InvalidOperationException) when (process?.HasExited ?? false)
        {
            Log.Debug("The process {pid} has already exited.", pid);
        }
        catch (ArgumentException ex)
        {
            // GetProcessById throws this when no process has the pid, so a gone process is a
            // warning, not an error.
            Log.Warning(ex, "The process {pid} couldn't be found, it might be expired.", pid);
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Error killing process {pid}.", pid);
            // Rethrown so the public kill methods collect it into their AggregateException.
            throw;
        }
        finally
        {
            if (isProcessCreated)
            {
                process?.Dispose();
            }
        }
    }

    protected abstract bool IsCriticalProcess(Process process, out string name);

    protected abstract IEnumerable<Process> GetProcessesByPath(string fullPath);
}

/*
 * Resolves the host name through three sources in order: the hostname command, the /etc/hostname
 * file, then Environment.MachineName. Each of the first two is used only when it yields a
 * non-empty trimmed string. An exception from the command or the file read ends in the MachineName
 * fallback.
 */
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Processes;
using Agent.Common.Extensions;

namespace Agent.Common.Services;

public class HostnameService : IHostnameService
{
    private readonly IPosixProcessService _processService;
    private readonly ILogger _logger;

    public HostnameService(IPosixProcessService processService, ILogger logger)
    {
        _processService = processService;
        _logger = logger;
    }

    /// <summary>
    /// Gets the computer hostname in a cross-distro way.
    /// Tries multiple methods to retrieve the hostname and returns the first successful result.
    /// </summary>
    public async Task<string> GetLinuxHostnameAsync()
    {
        try
        {
            // First, try using the 'hostname' command (works on all distros)
            _logger.Debug("Attempting to retrieve hostname using 'hostname' command");
            var result = await _processService.ExecuteCommandAsync("hostname");
            
            if (result.IsSuccessful())
            {
                // Trimming removes surrounding whitespace such as a trailing newline, so
                // whitespace-only output counts as empty.
                var hostname = result.ToAllOutput().Trim();
                if (!string.IsNullOrEmpty(hostname))
                {
                    _logger.Debug("Successfully retrieved hostname from 'hostname' command: {Hostname}", hostname);
                    return hostname;
                }
            }
            
            // Also reached when the command succeeded but printed nothing, so the logged exit code
            // may be zero.
            _logger.Debug("hostname command failed or returned empty. Exit code: {ExitCode}", result.ExitCode);

            // Fallback to reading /etc/hostname directly
            _logger.Debug("Attempting to read hostname from /etc/hostname");
            if (File.Exists("/etc/hostname"))
            {
                try
                {
                    // Same rule as the command: the trimmed content must be non-empty to be used.
                    var hostnameFromFile = (await File.ReadAllTextAsync("/etc/hostname")).Trim();
                    if (!string.IsNullOrEmpty(hostnameFromFile))
                    {
                        _logger.Debug("Successfully read hostname from /etc/hostname: {Hostname}", hostnameFromFile);
                        return hostnameFromFile;
                    }
                }
                catch (Exception ex)
                {
                    // A read failure is logged but not rethrown, letting control fall through to
                    // MachineName.
                    _logger.Error(ex, "Error reading /etc/hostname");
                }
            }
            else
            {
                _logger.Debug("/etc/hostname file does not exist");
            }

            // Last resort fallback - use MachineName property
            _logger.Debug("Using fallback Environment.MachineName: {MachineName}", Environment.MachineName);
            return Environment.MachineName;
        }
        catch (Exception ex)
        {
            // Catches failures outside the file read, such as the command execution throwing, and
            // uses the same last fallback.
            _logger.Error(ex, "Error retrieving hostname");
            return Environment.MachineName;
        }
    }
}

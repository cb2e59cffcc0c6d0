/*
 * Schedules a system restart by running the shutdown command through the injected process service,
 * converting the requested wait from seconds to minutes. Reboot catches any exception, logs it and
 * returns false instead.
 */
using System;
using Serilog;
using Serilog.Core;
using System.Linq;
using Brinefen.Agent.DataModels.Interfaces.Processes;
using Brinefen.Agent.DataModels.Interfaces.SystemControl;

namespace Brinefen.Agent.Services.SystemControl.Posix
{
    public class RebootService : IRebootService
    {
        private readonly ILogger _logger;
        private readonly IProcessService _processService;

        public RebootService(ILogger logger, IProcessService processService)
        {
            _logger = logger;
            _processService = processService;
        }

        public bool Reboot(int secondsToWait = 60)
        {
            try
            {
                return RebootWithShutdown(secondsToWait);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Reboot failed");
                return false;
            }
        }

        private bool RebootWithShutdown(int secondsToWait)
        {
            // Rounds up to whole minutes because the +N argument counts minutes: 60 gives 1, 61
            // gives 2 and 30 gives 1, while zero or negative gives +0, an immediate restart.
            var rebootMinutes = secondsToWait > 0
                ? Math.Max(1, (int)Math.Ceiling(secondsToWait / 60.0))
                : 0;

            var result = _processService.ExecuteHiddenApp(
                TimeSpan.FromSeconds(5),
                "shutdown",
                $"-r +{rebootMinutes}",
                false,
                null
            );

            _logger.Information("RebootWithShutdown: {Result}", result);
            // Success is judged only by a zero exit code from shutdown.
            return result.ExitCode == 0;
        }
    }
}

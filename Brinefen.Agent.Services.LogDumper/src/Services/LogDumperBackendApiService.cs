/*
 * Posts one log chunk as JSON to the configured log-dumper endpoint, tagged with the device's
 * registered identifier. The caller passes times as DateTime values, which are formatted into
 * strings in a LogDumpRequest. The post is attempted up to three times with a doubling pause
 * between attempts, and the last failure is rethrown to the caller.
 */
using Flurl;
using Flurl.Http;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.Http.Flurl;
using Brinefen.Agent.IPC.NamedPipe.Exceptions;
using Brinefen.Agent.Services.LogDumper.Models;

namespace Brinefen.Agent.Services.LogDumper.Services
{
    public interface ILogDumperBackendApiService
    {
        /// <summary>
        /// Sends one chunk; start and end are optional and stay null in the payload when not given.
        /// </summary>
        public Task SendLogDump(
            DateTime timestamp,
            string filename,
            string logContent,
            DateTime? start = null,
            DateTime? end = null,
            CancellationToken cancellationToken = default);
    }

    public class LogDumperBackendApiService : ILogDumperBackendApiService
    {
        private readonly ILogger logger;
        private readonly IDeviceConfig deviceConfig;
        private readonly IEndpointConfig endpointConfig;

        public LogDumperBackendApiService(ILogger logger, IDeviceConfig deviceConfig, IEndpointConfig endpointConfig)
        {
            this.logger = logger;
            this.deviceConfig = deviceConfig;
            this.endpointConfig = endpointConfig;
        }

        public async Task SendLogDump(
            DateTime timestamp,
            string filename,
            string logContent,
            DateTime? start = null,
            DateTime? end = null,
            CancellationToken cancellationToken = default)
        {
            logger.Debug("Sending log dump to server: {filename} for {timestamp} of {length} bytes length...",
                filename,
                timestamp,
                logContent.Length);

            // Registration is checked before any request, so an unregistered device fails at once
            // with BrinefenException and is never retried.
            string? uuid = deviceConfig.DeviceUuid;
            if (string.IsNullOrEmpty(uuid))
            {
                throw new BrinefenException("Can't dump logs because device is not registered yet");
            }

            // All three times use the current culture's 12-hour form with an AM/PM designator, so
            // a time of 14:05:09 becomes 02:05:09 PM in the time part.
            var payload = new LogDumpRequest
            {
                Uuid = uuid,
                File = filename,
                LogContent = logContent,
                Timestamp = timestamp.ToString("MM_dd_yyyy hh:mm:ss tt"),
                StartTimestamp = start?.ToString("MM_dd_yyyy hh:mm:ss tt"),
                EndTimestamp = end?.ToString("MM_dd_yyyy hh:mm:ss tt")
            };

            // Three attempts in all: a first failure leaves 2 and waits 10 s, a second leaves 1
            // and waits 20 s, and a third leaves 0 and rethrows.
            int retries = 3;
            var delay = TimeSpan.FromSeconds(10);
            while (true)
            {
                try
                {
                    await new Url(endpointConfig.LogDumperUrl)
                        .ConfigureBrinefenFlurl()
                        .WithLogging()
                        .PostJsonAsync(payload, cancellationToken: cancellationToken);

                    Log.Debug("LogDump {filename} for {timestamp} successfully sent to server", filename, timestamp);
                    break;
                }
                catch (Exception e)
                {
                    retries -= 1;
                    logger.Warning(e, "Can't dump log {filename} for {timestamp}, {retries} retries left",
                        filename, timestamp, retries);

                    if (retries < 1)
                    {
                        throw;
                    }

                    // A cancelled token makes this delay throw, which ends the loop instead of
                    // waiting out the remaining attempts.
                    await Task.Delay(delay, cancellationToken);
                    delay = delay  * 2;
                }
            }
        }
    }
}

/*
 * Keeps a Phoenix channel open for this device. InitAsync starts a background loop that checks the
 * channel every five seconds. When the channel is not connected, the loop disposes it and builds a
 * new one that connects to the configured URL with the device UUID as token, subscribes the
 * handlers and joins the device's topic. A failed connection only nulls the channel, so the next
 * pass retries. DisposeAsync sets the disposed flag, cancels the shared token, waits up to five
 * seconds for the loop and disposes any channel left.
 */
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Hosting.Abstractions;
using Brinefen.Agent.DataModels.Interfaces.Rtc.Phoenix;

namespace Brinefen.Agent.Features.Rtc.RealtimeChannel;

public class RealtimeChannel : ICanInitAsync, IAsyncDisposable
{
    private readonly ILogger _logger;
    private readonly IDeviceConfig _deviceConfig;
    private readonly IEndpointConfig _endpointConfig;
    /// <summary>
    /// Handlers arrive as IRealtimeChannelHandler and are stored as Phoenix consumers through
    /// interface covariance; every new channel subscribes them.
    /// </summary>
    private readonly IEnumerable<IPhoenixConsumer> _handlers;
    private readonly IPhoenixChannelFactory _phoenixChannelFactory;
    
    /// <summary>
    /// Marked volatile so the loop thread sees the flag set by DisposeAsync on its next check.
    /// </summary>
    private volatile bool _disposed;
    private Task? _connectionTask;
    
    /// <summary>
    /// Null whenever no usable connection exists; both the loop and DisposeAsync dispose it.
    /// </summary>
    private IPhoenixChannel? _channel;
    
    private readonly CancellationTokenSource _cancellationTokenSource;

    private static readonly TimeSpan ConnectionCheckInterval = TimeSpan.FromSeconds(5);

    public RealtimeChannel(ILogger logger, IDeviceConfig deviceConfig, IEndpointConfig endpointConfig, IEnumerable<IRealtimeChannelHandler> handlers, IPhoenixChannelFactory? phoenixChannelFactory = null)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _deviceConfig = deviceConfig ?? throw new ArgumentNullException(nameof(deviceConfig));
        _endpointConfig = endpointConfig ?? throw new ArgumentNullException(nameof(endpointConfig));
        _phoenixChannelFactory = phoenixChannelFactory ?? throw new ArgumentNullException(nameof(phoenixChannelFactory));
        _cancellationTokenSource = new CancellationTokenSource();
        _handlers = handlers ?? throw new ArgumentNullException(nameof(handlers));
    }

    /// <summary>
    /// A null channel counts as disconnected, which is what triggers the first connect.
    /// </summary>
    private bool IsConnected => _channel?.IsConnected ?? false;

    private async Task ConnectionLoopAsync()
    {
        _logger.Information("RealtimeChannel connection loop started");

        try
        {
            while (!_disposed)
            {
                try
                {
                    if (!IsConnected)
                    {
                        _logger.Debug("Connection is not alive");
                        
                        // Disposing the old channel before connecting keeps at most one channel
                        // alive at a time.
                        Disconnect("Connection is stale");

                        if (_disposed)
                            break;

                        await ConnectAsync().ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // Errors in a single pass are logged and the loop carries on with the next
                    // check.
                    _logger.Error(ex, "Connection loop error, continuing");
                }

                if (!_disposed)
                    await Task.Delay(ConnectionCheckInterval, _cancellationTokenSource.Token).ConfigureAwait(false);
            }
            
            Disconnect("Service is stopping");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Connection loop error, loop terminated");
        }

        _logger.Information("RealtimeChannel connection loop stopped");
    }

    private void Disconnect(string reason)
    {
        _logger.Information("Disconnecting RealtimeChannel: {reason}", reason);
        _channel?.Dispose();
        _channel = null;
    }

    private async Task ConnectAsync()
    {
        // This check sits outside the try, so a cancelled token throws to the loop's handler
        // instead of being logged as a connect failure.
        _cancellationTokenSource.Token.ThrowIfCancellationRequested();
        
        try
        {
            _logger.Information("Connecting RealtimeChannel...");

            // For a device UUID of "abc", the channel sends "abc" as its token and joins the topic
            // "device:abc".
            _channel = _phoenixChannelFactory.Create(c => c
                .Connect(_endpointConfig.FreebirdUrl)
                .With("token", _deviceConfig.DeviceUuid)
                .Subscribe(_handlers)
                .Join($"device:{_deviceConfig.DeviceUuid}")
            );

            await _channel.StartAsync(_cancellationTokenSource.Token).ConfigureAwait(false);
            
            if (_channel.IsConnected)
            {
                _logger.Information("RealtimeChannel connected successfully");
            }
            else
            {
                _logger.Warning("RealtimeChannel connection failed");
                // After a failure or an exception _channel is null, so the next pass after the
                // interval tries again.
                Disconnect("Connection failed");
            }
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Failed to connect RealtimeChannel");
            Disconnect("Connection exception");
        }
    }

    public Task InitAsync()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(RealtimeChannel));
        
        // Returns at once while the loop runs on the thread pool; if the token is already
        // cancelled, the task never starts.
        _connectionTask = Task.Run(async () => await ConnectionLoopAsync().ConfigureAwait(false), _cancellationTokenSource.Token);
        
        return Task.CompletedTask;
    }

    public async ValueTask DisposeAsync()
    {
        // Later calls return immediately.
        if (_disposed)
            return;
            
        _disposed = true;
        
        await _cancellationTokenSource.CancelAsync().ConfigureAwait(false);
        _cancellationTokenSource.Dispose();
        
        // Wait for connection loop to complete
        if (_connectionTask != null)
        {
            // Waits at most five seconds; a loop that is still running after that is left to
            // finish on its own.
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(5));
            if (await Task.WhenAny(_connectionTask, timeoutTask).ConfigureAwait(false) == timeoutTask)
                _logger.Warning("Connection loop did not complete within the timeout period");
        }

        _channel?.Dispose();
    }
}

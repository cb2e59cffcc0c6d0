/*
 * Keeps an in-memory table of SNMP devices built from policy, polls each one for its monitored
 * OIDs, and raises or resolves alerts on an alert stream when a device stays unreachable or a
 * value stays past its threshold. UpdatePolicy rebuilds the table under a semaphore and carries
 * existing device and monitor state across by id, so running timers survive a policy refresh.
 * PollDevices walks the table: each device's host is resolved to IPv4, an adapter from the factory
 * fetches the values, and the results drive the offline and threshold state machines. QueryCached
 * and QueryCachedAll report the stored results, while QueryLive does a one-off Get that touches no
 * stored state.
 */
using Brinefen.Agent.DataModels.Interfaces.Encryption;
using Brinefen.Agent.DataModels.Interfaces.Monitoring;
using SnmpPolicy = Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;
using SnmpPolicyRoot = Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.DataModels.Contracts.Monitoring;
using Brinefen.Agent.DataModels.Contracts.Snmp;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Brinefen.Agent.Services.Snmp;

public sealed class SnmpService : SnmpPolicyRoot.Snmp.ISnmpService
{
    // Alert keys and structure:
    // - Monitor alerts: snmp_monitor_{deviceId}_{monitorId}
    // - Offline alerts: snmp_offline_{deviceId}
    const string MonitorAlertName = "snmp_monitor";
    /// <summary>
    /// Raise and resolve events for one device or monitor are built with the same key, which is
    /// what pairs a recovery with its earlier alert.
    /// </summary>
    const string OfflineAlertName = "snmp_offline";

    readonly SnmpPolicy.ISnmpAdapterFactory _adapterFactory;
    readonly IAlertStream _alertStream;
    /// <summary>
    /// Optional; when absent, device policies and live-query credentials are passed to the adapter
    /// exactly as received.
    /// </summary>
    readonly IBulkDecryptor? _bulkDecryptor;
    readonly Serilog.ILogger _logger;
    /// <summary>
    /// Single-slot semaphore that serialises UpdatePolicy calls, so two overlapping updates cannot
    /// both read the same old table and then overwrite each other's result.
    /// </summary>
    readonly SemaphoreSlim _updateLock = new(1, 1);
    
    // Active devices dictionary - read by PollDevices, replaced by UpdatePolicy under _updateLock
    Dictionary<ulong, SnmpDevice> _devices = new();

    public SnmpService(
        SnmpPolicy.ISnmpAdapterFactory adapterFactory,
        IAlertStream alertStream,
        Serilog.ILogger logger,
        IBulkDecryptor? bulkDecryptor = null)
    {
        _adapterFactory = adapterFactory;
        _alertStream = alertStream;
        _logger = logger;
        _bulkDecryptor = bulkDecryptor;
    }

    /// <summary>
    /// A null policy or null device list leaves the current table as it is, while an empty list
    /// drops every device. A duplicate DeviceId makes ToDictionary throw before the assignment, so
    /// the previous table stays and the exception propagates after the lock is released.
    /// </summary>
    public async Task UpdatePolicy(SnmpPolicyRoot.ISnmpPolicy policy)
    {
        if (policy?.SnmpDevices == null)
        {
            _logger.Warning("SNMP policy is null or has no devices, skipping update");
            return;
        }

        await _updateLock.WaitAsync();
        try
        {
            // Runs before any device entry is built from the list.
            _bulkDecryptor?.DecryptAll(policy.SnmpDevices);

            // Process each device policy - either create new device state or update existing one
            _devices = policy.SnmpDevices.Select(
                dp => _devices.TryGetValue(dp.DeviceId, out var old)
                    ? UpdateExistingDevice(dp, old)
                    : CreateNewDevice(dp)).ToDictionary(d => d.Policy.DeviceId);
        }
        finally
        {
            _updateLock.Release();
        }
    }

    /// <summary>
    /// Monitors whose id is still present keep their old state object, new ids start fresh, and
    /// removed ids are dropped with their state. The entry takes the new policy, but an AlertAt
    /// already set keeps the time computed from the old ThresholdDuration until that breach ends.
    /// </summary>
    static SnmpDevice UpdateExistingDevice(SnmpPolicyRoot.ISnmpDevicePolicy dp, SnmpDevice old)
    {
        var monitors = (dp.OidMonitors ?? Array.Empty<SnmpPolicyRoot.ISnmpDeviceOidMonitorPolicy>())
            .Select(mp =>
                old.Monitors.TryGetValue(mp.MonitorId, out var oldMonitor)
                    ? new SnmpMonitorEntry(dp, mp, oldMonitor.State)
                    : CreateNewMonitorEntry(dp, mp))
            .ToDictionary(m => m.Policy.MonitorId);
        // Reuses the old device state object, so LastOnline and any pending offline timer carry
        // over.
        return new(dp, old.State, monitors);
    }

    /// <summary>
    /// LastOnline starts at the time of adding, so cached queries show that time until the first Ok
    /// poll.
    /// </summary>
    SnmpDevice CreateNewDevice(SnmpPolicyRoot.ISnmpDevicePolicy dp)
    {
        _logger.Debug("Adding SNMP device {DeviceId} {Uri} {Name}",
            dp.DeviceId, dp.Uri, dp.Name);

        var state = new SnmpDeviceState { LastOnline = DateTime.UtcNow };
        var monitors = (dp.OidMonitors ?? Array.Empty<SnmpPolicyRoot.ISnmpDeviceOidMonitorPolicy>())
            .Select(mp => CreateNewMonitorEntry(dp, mp))
            .ToDictionary(m => m.Policy.MonitorId);
        return new(dp, state, monitors);
    }

    /// <summary>
    /// Fresh monitor state has a null value and the default status until the first poll fills it.
    /// </summary>
    static SnmpMonitorEntry CreateNewMonitorEntry(
        SnmpPolicyRoot.ISnmpDevicePolicy dp,
        SnmpPolicyRoot.ISnmpDeviceOidMonitorPolicy mp) =>
        new(dp, mp, new());

    /// <summary>
    /// Devices are polled one at a time. Cancellation is checked only between devices, so a Get
    /// already running is not cut short. A policy update during the loop assigns a new table, and
    /// this pass finishes over the dictionary it started with.
    /// </summary>
    public async Task PollDevices(CancellationToken cancellationToken = default)
    {
        foreach (var device in _devices.Values)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await PollDeviceAsync(device);
        }
    }

    public async Task<SnmpPolicy.ISnmpLiveReply> QueryLive(SnmpPolicy.ISnmpLiveQuery request)
    {
        _logger.Debug("SNMP live query: {RequestId} {Uri} {Oid} {Version}",
            request.RequestId, request.Uri, request.Oid, request.Version);

        var reply = new SnmpLiveReply { RequestId = request.RequestId };
        var hostInfo = await ResolveHostAsync(request.Uri);
        if (hostInfo == null) {
            reply.Error = SnmpPolicyRoot.Snmp.SnmpMonitorStatus.BadUri;
            return reply;
        }

        var (host, port) = hostInfo.Value;
        // Timeout arrives in seconds; for example, 5 becomes 5000 ms.
        var timeout = request.Timeout * 1000;
        string[] getOids = [request.Oid];

        SnmpConnectionInfo connInfo;
        // A V3 request without V3Security falls to the community branch and still passes V3 as the
        // version.
        if (request.Version == SnmpPolicyRoot.Snmp.SnmpVersion.V3 && request.V3Security is not null)
        {
            if (_bulkDecryptor is not null && request.V3Security is SnmpV3SecurityDto dto)
            {
                // Only the concrete DTO type is decrypted; any other implementation goes to the
                // adapter as received.
                _bulkDecryptor.DecryptAll(new[] { dto });
            }
            connInfo = new SnmpConnectionInfo(host, port, timeout, request.V3Security);
        }
        else
        {
            connInfo = new SnmpConnectionInfo(host, port, timeout, request.Community ?? "public", request.Version);
        }

        var adapter = _adapterFactory.CreateAdapter(request.Version);
        var result = await adapter.Get(connInfo, getOids);

        // Ok with exactly one result gives that result's value or its status as the error. Ok with
        // zero or several results gives NotFound, Unavailable maps to Unavailable, and any other
        // device status is reported as BadUri.
        switch (result.DeviceStatus)
        {
            case SnmpPolicyRoot.Snmp.SnmpDeviceStatus.Ok:
                if (result.OidResults.Count == 1)
                {
                    var oidResult = result.OidResults[0];
                    if (oidResult.Status == SnmpPolicyRoot.Snmp.SnmpMonitorStatus.Ok)
                        reply.Value = oidResult.Value;
                    else
                        reply.Error = oidResult.Status;
                }
                else
                {
                    reply.Error = SnmpPolicyRoot.Snmp.SnmpMonitorStatus.NotFound;
                }
                break;

            case SnmpPolicyRoot.Snmp.SnmpDeviceStatus.Unavailable:
                reply.Error = SnmpPolicyRoot.Snmp.SnmpMonitorStatus.Unavailable;
                break;

            default:
                reply.Error = SnmpPolicyRoot.Snmp.SnmpMonitorStatus.BadUri;
                break;
        }

        return reply;
    }

    /// <summary>
    /// Answers from stored state without contacting the device. An unknown id gets NotFound with
    /// the current time, and the reply is returned as an already completed task.
    /// </summary>
    public Task<SnmpPolicyRoot.Snmp.ISnmpCachedReply> QueryCached(SnmpPolicyRoot.Snmp.ISnmpCachedQuery query)
    {
        var reply = new SnmpCachedReply { RequestId = query.RequestId };

        if (_devices.TryGetValue(query.DeviceId, out var device))
        {
            // LastOnline is the last poll that returned Ok (or the time the device was added), not
            // the last poll attempt.
            reply.UpdatedAt = device.State.LastOnline;
            reply.Status = device.State.LastStatus;
            reply.ValueItems = device.Monitors.Values
                .Select(m => m.ToSnmpValue())
                .ToList();
        }
        else
        {
            reply.UpdatedAt = DateTime.UtcNow;
            reply.Status = SnmpPolicyRoot.Snmp.SnmpDeviceStatus.NotFound;
        }

        return Task.FromResult<SnmpPolicyRoot.Snmp.ISnmpCachedReply>(reply);
    }

    /// <summary>
    /// One entry per device in the current table, built the same way as a single cached reply.
    /// </summary>
    public Task<SnmpPolicyRoot.Snmp.ISnmpDeviceInfo[]> QueryCachedAll()
    {
        var result = _devices.Values
            .Select(d => new SnmpDeviceInfo
            {
                DeviceId = d.Policy.DeviceId,
                UpdatedAt = d.State.LastOnline,
                Status = d.State.LastStatus,
                ValueItems = d.Monitors.Values.Select(m => m.ToSnmpValue()).ToList()
            } as SnmpPolicyRoot.Snmp.ISnmpDeviceInfo)
            .ToArray();
        return Task.FromResult(result);
    }

    async Task PollDeviceAsync(SnmpDevice device)
    {
        // Captured once so every timer set or compared in this pass uses the same instant.
        var now = DateTime.UtcNow;

        // Resolve host name to IP address
        var hostInfo = await ResolveHostAsync(device.Policy.Uri);
        if (hostInfo == null)
        {
            _logger.Error("DNS resolution error for {Host}", device.Policy.Uri?.Host);
            // Do not change device state or trigger alerts on DNS errors.
            return;
        }

        // Get monitored OIDs
        var (host, port) = hostInfo.Value;
        var timeout = device.Policy.Timeout * 1000; // Convert to milliseconds

        // OIDs are keyed with leading dots removed, and returned OIDs are trimmed the same way
        // further down, so ".1.3.6" and "1.3.6" match. Two monitors with the same trimmed OID
        // share one slot, and only one of them is polled and updated.
        var oidToMonitor = new Dictionary<string, SnmpMonitorEntry>();
        foreach (var monitor in device.Monitors.Values)
        {
            oidToMonitor[monitor.Policy.Oid.TrimStart('.')] = monitor;
        }

        // Poll the device
        SnmpConnectionInfo connInfo;
        if (device.Policy.Version == SnmpPolicyRoot.Snmp.SnmpVersion.V3)
        {
            // For V3, create a wrapper that implements ISnmpV3Security from the device policy
            connInfo = new SnmpConnectionInfo(host, port, timeout, new SnmpV3SecurityProxy(device.Policy));
        }
        else
        {
            connInfo = new SnmpConnectionInfo(host, port, timeout, device.Policy.Community ?? "public", device.Policy.Version);
        }
        var adapter = _adapterFactory.CreateAdapter(device.Policy.Version);
        var result = await adapter.Get(connInfo, oidToMonitor.Keys);
        var deviceState = device.State;
        // Recorded before branching, so cached queries see failure statuses too.
        deviceState.LastStatus = result.DeviceStatus;

        // Only Unavailable runs the offline timer. Any other status counts as reachable here: it
        // clears offline tracking and sends a recovery alert if one was raised and
        // AutoResolveOfflineAlert is set.
        if (result.DeviceStatus == SnmpPolicyRoot.Snmp.SnmpDeviceStatus.Unavailable)
        {
            DoOfflineChecks(device, deviceState, now);
        }
        else
        {
            if (deviceState.OfflineAlertAt != null)
            {
                if (deviceState.OfflineAlerted != null && device.Policy.AutoResolveOfflineAlert)
                {
                    PushOfflineAlert(device, false);
                }

                deviceState.OfflineAlerted = null;
                deviceState.OfflineAlertAt = null;
            }
        }

        // Values and LastOnline change only on Ok; on other statuses every monitor keeps its
        // previous value and status.
        if (result.DeviceStatus != SnmpPolicyRoot.Snmp.SnmpDeviceStatus.Ok)
        {
            return;
        }

        deviceState.LastOnline = now;
        // Returned OIDs with no matching monitor are ignored, and monitors missing from the
        // results keep their previous state.
        foreach (var oidResult in result.OidResults)
        {
            if (oidToMonitor.TryGetValue(oidResult.Oid.TrimStart('.'), out var monitor))
            {
                CheckMonitoredItemState(monitor, oidResult, now);
            }
        }
    }

    /// <summary>
    /// A null threshold turns offline alerting off for the device. With a threshold of 300 s, the
    /// first Unavailable poll at t=0 sets OfflineAlertAt to t=300. A poll at t=240 returns early,
    /// and the poll at t=300 raises the alert once; OfflineAlerted blocks repeats until the device
    /// answers again. A threshold of 0 alerts on the first Unavailable poll.
    /// </summary>
    void DoOfflineChecks(SnmpDevice device, SnmpDeviceState deviceState, DateTime now)
    {
        if (device.Policy.OfflineDurationThreshold == null)
        {
            return;
        }

        if (deviceState.OfflineAlertAt == null)
        {
            deviceState.OfflineBreached = now;
            deviceState.OfflineAlertAt = now.AddSeconds(device.Policy.OfflineDurationThreshold.Value);
            deviceState.OfflineAlerted = null;
        }

        if (deviceState.OfflineAlertAt > now)
        {
            return;
        }

        if (deviceState.OfflineAlerted == null)
        {
            PushOfflineAlert(device, true);
            deviceState.OfflineAlerted = now;
        }
    }

    /// <summary>
    /// NotFound clears the value and status but leaves any breach timer as it is. Every other
    /// per-OID status stores the returned value and goes on to the threshold test.
    /// </summary>
    void CheckMonitoredItemState(
        SnmpMonitorEntry monitor,
        SnmpPolicyRoot.Snmp.ISnmpOidResult oidResult,
        DateTime now)
    {
        var state = monitor.State;
        if (oidResult.Status == SnmpPolicyRoot.Snmp.SnmpMonitorStatus.NotFound)
        {
            state.LastValue = null;
            state.LastStatus = SnmpPolicyRoot.Snmp.SnmpMonitorStatus.NotFound;
            return;
        }

        // Must come before TestThreshold, which reads the value from state rather than from the
        // result.
        state.LastValue = oidResult.Value;

        // The test returns bool?, and only true counts as a breach. A null (unparseable value or
        // unsupported operator) is handled like a pass: it clears timers and may send a recovery
        // alert.
        if (TestThreshold(monitor) == true)
        {
            HandleBreachedThreshold(monitor, state, now);
        }
        else
        {
            if (state.AlertAt != null)
            {
                if (state.AlertedAt != null && monitor.Policy.AutoResolve)
                {
                    PushMonitorAlert(monitor, false);
                }

                state.AlertedAt = null;
                state.AlertAt = null;
            }

            state.LastStatus = SnmpPolicyRoot.Snmp.SnmpMonitorStatus.Ok;
        }
    }

    /// <summary>
    /// Same timing scheme as the offline check. With ThresholdDuration 60 and a breach first seen
    /// at t=0, AlertAt becomes t=60 and the status is OoB. The poll at or after t=60 pushes the
    /// alert once and sets Active. A duration of 0 alerts on the first breaching poll.
    /// </summary>
    void HandleBreachedThreshold(SnmpMonitorEntry monitor, SnmpMonitorState state, DateTime now)
    {
        if (state.AlertAt == null)
        {
            state.BreachedAt = now;
            state.AlertAt = now.AddSeconds(monitor.Policy.ThresholdDuration);
            state.AlertedAt = null;
            state.LastStatus = SnmpPolicyRoot.Snmp.SnmpMonitorStatus.OoB;
        }

        if (state.AlertAt > now)
        {
            return;
        }

        if (state.AlertedAt == null)
        {
            PushMonitorAlert(monitor, true);
            state.AlertedAt = now;
            state.LastStatus = SnmpPolicyRoot.Snmp.SnmpMonitorStatus.Active;
        }
    }

    /// <summary>
    /// No operator means the monitor never breaches. Value types other than String and Number give
    /// null.
    /// </summary>
    static bool? TestThreshold(SnmpMonitorEntry monitor)
    {
        if (monitor.Policy.ThresholdOperator == null)
            return false;

        return monitor.Policy.ValueType switch
        {
            SnmpPolicyRoot.Snmp.SnmpValueType.String =>
                TestStringThreshold(monitor.State.LastValue, monitor.Policy.ThresholdArgument, monitor.Policy.ThresholdOperator),
            SnmpPolicyRoot.Snmp.SnmpValueType.Number =>
                TestNumberThreshold(monitor.State.LastValue, monitor.Policy.ThresholdArgument, monitor.Policy.ThresholdOperator),
            _ => null
        };
    }

    /// <summary>
    /// Blank input returns false, but a parse failure returns null. Parsing uses the invariant
    /// culture, so "1,5" fails and ends up in the catch.
    /// </summary>
    static bool? TestNumberThreshold(
        string? value,
        string? thresholdArg,
        SnmpPolicyRoot.Snmp.SnmpThresholdOperator? op)
    {
        if (string.IsNullOrWhiteSpace(value) || string.IsNullOrWhiteSpace(thresholdArg))
            return false;

        try
        {
            var left = double.Parse(value, CultureInfo.InvariantCulture);
            var right = double.Parse(thresholdArg, CultureInfo.InvariantCulture);

            return op switch
            {
                SnmpPolicyRoot.Snmp.SnmpThresholdOperator.Equal => Math.Abs(left - right) < double.Epsilon,
                SnmpPolicyRoot.Snmp.SnmpThresholdOperator.NotEqual => Math.Abs(left - right) >= double.Epsilon,
                SnmpPolicyRoot.Snmp.SnmpThresholdOperator.Greater => left > right,
                SnmpPolicyRoot.Snmp.SnmpThresholdOperator.GreaterOrEqual => left >= right,
                SnmpPolicyRoot.Snmp.SnmpThresholdOperator.Less => left < right,
                SnmpPolicyRoot.Snmp.SnmpThresholdOperator.LessOrEqual => left <= right,
                _ => null
            };
        } catch
        {
            return null;
        }
    }

    static bool? TestStringThreshold(
        string? value,
        string? thresholdArg,
        SnmpPolicyRoot.Snmp.SnmpThresholdOperator? op)
    {
        // Unlike the numeric test, a null value or argument gives null, not false.
        if (value is null || thresholdArg is null)
            return null;

        return op switch
        {
            SnmpPolicyRoot.Snmp.SnmpThresholdOperator.Contains => value.IndexOf(thresholdArg, StringComparison.InvariantCulture) >= 0,
            SnmpPolicyRoot.Snmp.SnmpThresholdOperator.NotContains => value.IndexOf(thresholdArg, StringComparison.InvariantCulture) < 0,
            SnmpPolicyRoot.Snmp.SnmpThresholdOperator.Equal => string.Compare(value, thresholdArg, StringComparison.InvariantCulture) == 0,
            SnmpPolicyRoot.Snmp.SnmpThresholdOperator.NotEqual => string.Compare(value, thresholdArg, StringComparison.InvariantCulture) != 0,
            _ => null
        };
    }

    /// <summary>
    /// A raise message holds a threshold line, a current-value line, a blank line and the policy's
    /// alert text, while a recovery is one short line. The payload field names differ between raise
    /// and resolve.
    /// </summary>
    void PushMonitorAlert(SnmpMonitorEntry monitor, bool isActive)
    {
        var now = DateTime.UtcNow;
        var key = $"{MonitorAlertName}_{monitor.Device.DeviceId}_{monitor.Policy.MonitorId}";
        string msg;
        if (isActive)
        {
            msg = new StringBuilder()
                .AppendLine($"{monitor.Policy.Name} (threshold): {monitor.Policy.ThresholdArgument} {monitor.Policy.Unit}")
                .AppendLine($"{monitor.Policy.Name} (current): {monitor.State.LastValue} {monitor.Policy.Unit}")
                .AppendLine()
                .AppendLine(monitor.Policy.AlertMessage)
                .ToString();
        }
        else
        {
            msg = $"{monitor.Policy.Name} recovered";
        }

        _logger.Debug("SNMP monitor alert {Key} isActive={IsActive}", key, isActive);

        var payload = isActive
            ? (object)new { deviceId = monitor.Device.DeviceId, monitorId = monitor.Policy.MonitorId }
            : (object)new { resolvedDeviceId = monitor.Device.DeviceId, resolvedMonitorId = monitor.Policy.MonitorId };

        _alertStream.Push(new AlertEvent(MonitorAlertName, key, true, monitor.Policy.AutoResolve, isActive, now, now, msg, AlertType.Device, payload));
    }

    /// <summary>
    /// Same shape as monitor alerts, keyed by device id alone.
    /// </summary>
    void PushOfflineAlert(SnmpDevice device, bool isActive)
    {
        var now = DateTime.UtcNow;
        var key = $"{OfflineAlertName}_{device.Policy.DeviceId}";
        var msg = isActive
            ? $"{device.Policy.Name} is offline"
            : $"{device.Policy.Name} is back online";

        _logger.Debug("SNMP offline alert {Key} isActive={IsActive}", key, isActive);

        var payload = isActive
            ? (object)new { deviceId = device.Policy.DeviceId }
            : (object)new { resolvedDeviceId = device.Policy.DeviceId };

        _alertStream.Push(new AlertEvent(OfflineAlertName, key, true, device.Policy.AutoResolveOfflineAlert, isActive, now, now, msg, AlertType.Device, payload));
    }

    /// <summary>
    /// A null URI returns null without logging. Otherwise the first IPv4 address is used, so a host
    /// that resolves only to IPv6 returns null. Any lookup exception is logged and also turned into
    /// null, and the polling caller then logs its own error as well.
    /// </summary>
    async Task<(string Host, int Port)?> ResolveHostAsync(Uri? uri)
    {
        if (uri == null)
        {
            return null;
        }

        try
        {
            var address = (await Dns.GetHostAddressesAsync(uri.Host))
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);

            if (address == null)
            {
                _logger.Error("DNS resolution error for {Host}", uri.Host);
                return null;
            }

            // Uri.Port is -1 when there is no explicit port and no default port for the scheme;
            // that case, like any non-positive port, becomes 161.
            var port = uri.Port > 0 ? uri.Port : 161;
            return (address.ToString(), port);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to resolve {Host}", uri.Host);
            return null;
        }
    }

    /// <summary>
    /// Reads each credential from the device policy at the time of access rather than copying it.
    /// </summary>
    internal class SnmpV3SecurityProxy : SnmpPolicyRoot.Snmp.ISnmpV3Security
    {
        readonly SnmpPolicyRoot.ISnmpDevicePolicy _policy;
        public SnmpV3SecurityProxy(SnmpPolicyRoot.ISnmpDevicePolicy policy) => _policy = policy;
        public string? UserName => _policy.UserName;
        public string? AuthProtocol => _policy.AuthProtocol;
        public string? AuthKey => _policy.AuthKey;
        public string? PrivProtocol => _policy.PrivProtocol;
        public string? PrivKey => _policy.PrivKey;
        public string? ContextName => _policy.ContextName;
    }

    /// <summary>
    /// On a policy update, Policy and Monitors are replaced, while the State object is carried
    /// over.
    /// </summary>
    internal class SnmpDevice(
        SnmpPolicyRoot.ISnmpDevicePolicy policy,
        SnmpDeviceState state,
        Dictionary<ulong, SnmpMonitorEntry> monitors)
    {
        public SnmpPolicyRoot.ISnmpDevicePolicy Policy { get; } = policy;
        public SnmpDeviceState State { get; } = state;
        public Dictionary<ulong, SnmpMonitorEntry> Monitors { get; } = monitors;
    }

    /// <summary>
    /// Holds the device policy so alert keys and payloads can include the device id.
    /// </summary>
    internal class SnmpMonitorEntry(
        SnmpPolicyRoot.ISnmpDevicePolicy device,
        SnmpPolicyRoot.ISnmpDeviceOidMonitorPolicy policy,
        SnmpMonitorState state)
    {
        public SnmpPolicyRoot.ISnmpDevicePolicy Device { get; } = device;
        public SnmpPolicyRoot.ISnmpDeviceOidMonitorPolicy Policy { get; } = policy;
        public SnmpMonitorState State { get; } = state;

        /// <summary>
        /// Snapshot of the monitor's id, last value and last status for the cached-query replies.
        /// </summary>
        public SnmpValueDto ToSnmpValue() => new SnmpValueDto(
            Policy.MonitorId,
            State.LastValue,
            State.LastStatus);
    }

    /// <summary>
    /// OfflineBreached marks when the current unreachable stretch began, OfflineAlertAt when the
    /// alert is due, and OfflineAlerted when it was raised. Null means no stretch or alert is
    /// pending.
    /// </summary>
    internal class SnmpDeviceState
    {
        public SnmpPolicyRoot.Snmp.SnmpDeviceStatus LastStatus { get; set; }
        public DateTime LastOnline { get; set; }
        public DateTime? OfflineBreached { get; set; }
        public DateTime? OfflineAlertAt { get; set; }
        public DateTime? OfflineAlerted { get; set; }
    }

    /// <summary>
    /// BreachedAt, AlertAt and AlertedAt follow the same pattern as the device's offline fields,
    /// but for one monitor's threshold breach.
    /// </summary>
    internal class SnmpMonitorState
    {
        public SnmpPolicyRoot.Snmp.SnmpMonitorStatus LastStatus { get; set; }
        public string? LastValue { get; set; }
        public DateTime? BreachedAt { get; set; }
        public DateTime? AlertAt { get; set; }
        public DateTime? AlertedAt { get; set; }
    }
}

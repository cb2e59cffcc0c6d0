using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Agent.Common.Services;
using Brinefen.Agent.DataModels.Contracts.Snmp;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions.Snmp;
using Brinefen.Agent.DataModels.Interfaces.Encryption;
using Brinefen.Agent.DataModels.Interfaces.ServiceAbstractions;
using Brinefen.Agent.DataModels.Interfaces.SyncEngine;
using Brinefen.Agent.Features.Monitoring;
using Brinefen.Agent.Features.Rtc.RealtimeChannel;
using Brinefen.Agent.Rtc.Phoenix;
using Flurl.Http.Testing;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Xunit;

namespace Brinefen.Agent.Tests;

/// <summary>Debian's snmpd on a free loopback port, with a community and three v3 users.</summary>
public sealed class SnmpdFixture : IDisposable
{
    /// <summary>
    /// Holds the config and snmpd's persistent state; Dispose deletes it.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("snmpd-").FullName;
    readonly Process _snmpd;
    /// <summary>
    /// The port is picked once per fixture and given both to snmpd and to the tests.
    /// </summary>
    public int Port { get; } = FreeUdpPort();

    public SnmpdFixture()
    {
        var conf = Path.Combine(_dir, "snmpd.conf");
        File.WriteAllText(conf, """
            rocommunity public 127.0.0.1
            sysLocation TestLab
            createUser u_shaaes SHA authpass1 AES privpass1
            createUser u_sha256aes256 SHA-256 authpass1 AES-256 privpass1
            createUser u_md5des MD5 authpass1 DES privpass1
            rouser u_shaaes priv
            rouser u_sha256aes256 priv
            rouser u_md5des priv
            """);
        // The snmpd flags: -f keeps it in the foreground so Kill stops it, -Lo logs to stdout, and
        // -C skips the default config files so only this config applies.
        var start = new ProcessStartInfo("/usr/sbin/snmpd", $"-f -Lo -C -c {conf} udp:127.0.0.1:{Port}") { RedirectStandardOutput = true, RedirectStandardError = true };
        // SNMP_PERSISTENT_DIR keeps the keys stored by createUser in the temp folder, and an empty
        // MIBS stops snmpd from loading MIB files.
        start.Environment["SNMP_PERSISTENT_DIR"] = _dir;
        start.Environment["MIBS"] = "";
        _snmpd = Process.Start(start)!;
        // Output is read asynchronously, so a full stdout or stderr pipe cannot block the daemon.
        _snmpd.BeginOutputReadLine();
        _snmpd.BeginErrorReadLine();
        // Tries up to 51 gets with a 200 ms timeout each. The filter stops catching once tries
        // reaches 50 or snmpd has exited, so a daemon that never answers fails the fixture.
        for (var tries = 0; ; tries++)
            try
            {
                Messenger.Get(VersionCode.V2, new IPEndPoint(IPAddress.Loopback, Port), new OctetString("public"),
                    [new Variable(new ObjectIdentifier("1.3.6.1.2.1.1.6.0"), null)], 200);
                return;
            }
            catch (Exception) when (tries < 50 && !_snmpd.HasExited) { }
    }

    public static int FreeUdpPort()
    {
        // The OS chooses the port, and the socket closes on return, so nothing listens there
        // afterwards; the offline device in the polling test relies on that.
        using var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)socket.Client.LocalEndPoint!).Port;
    }

    public void Dispose()
    {
        // Waiting for the exit ensures snmpd no longer uses the folder when it is deleted.
        _snmpd.Kill();
        _snmpd.WaitForExit();
        Directory.Delete(_dir, true);
    }
}

public class SnmpTests(SnmpdFixture snmpd) : IClassFixture<SnmpdFixture>
{
    const string SysLocation = "1.3.6.1.2.1.1.6.0";

    [Theory]
    [InlineData("V1", null, null, null)]
    [InlineData("V2c", null, null, null)]
    [InlineData("V3", "u_shaaes", "Sha1", "Aes128")]
    [InlineData("V3", "u_sha256aes256", "Sha256", "Aes256")]
    [InlineData("V3", "u_md5des", "Md5", "Des")]
    public async Task OidCheckRequestAnswersTheLiveValueWithEncryptedV3Passwords(string version, string? user, string? auth, string? priv)
    {
        using var agent = new TestAgent();
        // Every case must return request id 7 from the envelope, the value TestLab and no error,
        // for each version and each v3 auth/privacy pair.
        var reply = await QueryAsync(agent, version, SysLocation, snmpd.Port, user: user, auth: auth, priv: priv);
        Assert.Equal((7ul, "TestLab", (SnmpMonitorStatus?)null), (reply.RequestId, reply.Value, reply.Error));
    }

    [Theory]
    [InlineData("V1", "public", "1.3.6.1.2.1.1.99.0", SnmpMonitorStatus.Down)]   // noSuchName error
    [InlineData("V2c", "public", "1.3.6.1.2.1.1.99.0", SnmpMonitorStatus.Down)]  // noSuchObject value
    [InlineData("V2c", "wrong", SysLocation, SnmpMonitorStatus.Unavailable)]      // dropped: timeout
    public async Task OidCheckRequestReportsAMissingOidOrAnUnavailableDevice(string version, string community, string oid, SnmpMonitorStatus error)
    {
        using var agent = new TestAgent();
        var reply = await QueryAsync(agent, version, oid, snmpd.Port, community);
        // Neither failure yields a value; each one maps to its own status.
        Assert.Equal(((string?)null, (SnmpMonitorStatus?)error), (reply.Value, reply.Error));
    }

    [Fact]
    public async Task PolledDevicesRaiseThresholdAndOfflineAlertsThroughTheAlertingEngine()
    {
        using var agent = new TestAgent();
        // Two devices are configured. "lab" is reachable over v3, and its location monitor
        // breaches at once because it tests equality with TestLab; its OID also carries a leading
        // dot. "gone" points at a free port with nothing listening, so it only times out and goes
        // offline after its 1 s offline_duration.
        var options = $$"""
            {"shop":{"rs_subdomain":"shop1"},"device":{"active":true,"brinefen_options":{"snmp_devices":[
              {"device_id":1,"name":"lab","uri":"udp://127.0.0.1:{{snmpd.Port}}","version":"V3","snmp_timeout":1,
               "username":"u_sha256aes256","auth_protocol":"Sha256","auth_password":"{{Encrypt(agent, "authpass1")}}",
               "encryption":"Aes256","encryption_password":"{{Encrypt(agent, "privpass1")}}",
               "oid_monitors":[{"monitor_id":2,"oid":".{{SysLocation}}","name":"location","value_type":"String",
                 "threshold_op":"Equal","threshold_value":"TestLab","threshold_duration":0,"alert_message":"moved"}]},
              {"device_id":3,"name":"gone","uri":"udp://127.0.0.1:{{SnmpdFixture.FreeUdpPort()}}","version":"V2c","community":"public",
               "snmp_timeout":1,"offline_duration":1,"oid_monitors":[{"monitor_id":4,"oid":"{{SysLocation}}","name":"location","value_type":"String"}]}]} } }
            """;
        agent.Http.ForCallsTo("*/device_api/sync_device*").RespondWith(options);
        agent.Http.ForCallsTo("*/device_api/check_active*").RespondWith("""{"active":true}""");
        // Every other call, rmm_alert included, is answered with an empty JSON object.
        agent.Http.RespondWith("{}");
        await agent.Resolve<AlertStorage>().InitAsync();
        await agent.Resolve<AlertingEngine>().InitAsync();
        var sync = agent.Resolve<ISyncService>();

        await sync.SmallSync(default);   // polls nothing yet, then takes the policy
        await sync.TinySync(default);    // the monitor alerts at once; the dead device starts its 1 s
        await Until(() => Alerted(agent, "*\"snmp_monitor\"*TestLab*moved*\"deviceId\":1,\"monitorId\":2*"));
        // After one poll the dead device has not passed its offline_duration yet, so no
        // snmp_offline alert may exist.
        Assert.DoesNotContain(agent.Http.CallLog, c => c.RequestBody?.Contains("snmp_offline") == true);
        await sync.TinySync(default);    // a second unavailable poll, past the threshold
        await Until(() => Alerted(agent, "*\"snmp_offline\"*gone is offline*\"deviceId\":3*"));
        // Alerted requires exactly one match, so the second poll must not have posted the monitor
        // alert again.
        Assert.True(Alerted(agent, "*snmp_monitor*"));   // once per breach
    }

    /// <summary>
    /// Turns Flurl's assertion into a bool, so it can be polled: exactly one matching rmm_alert
    /// POST gives true, and any other count gives false.
    /// </summary>
    static bool Alerted(TestAgent agent, string body)
    {
        try { agent.Http.ShouldHaveCalled(TestAgent.ApiUrl + "/device_api/rmm_alert").WithVerb(HttpMethod.Post).WithRequestBody(body).Times(1); }
        catch (HttpTestException) { return false; }
        return true;
    }

    /// <summary>
    /// Checks every 100 ms for about 5 s, then asserts once more so a timeout fails the test.
    /// </summary>
    static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 50 && !condition(); i++)
            await Task.Delay(100);
        Assert.True(condition());
    }

    /// <summary>
    /// Encrypts with RSA OAEP SHA-1 under the agent's public key and returns the ciphertext as
    /// base64.
    /// </summary>
    static string Encrypt(TestAgent agent, string plain)
    {
        using var rsa = RSA.Create();
        rsa.ImportFromPem(agent.Resolve<IRsaCryptoService>().GetPublicKey().Value);
        return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(plain), RSAEncryptionPadding.OaepSHA1));
    }

    /// <summary>The oid_check_request frame, as the channel receives it, through the registered handler.</summary>
    static async Task<SnmpLiveReply> QueryAsync(TestAgent agent, string version, string oid, int port,
        string community = "public", string? user = null, string? auth = null, string? priv = null)
    {
        // Without a user, snmpv3_settings is JSON null; with one, it carries the user name, both
        // protocols and both encrypted keys.
        var v3 = user == null ? "null" : $$"""{"user_name":"{{user}}","auth_protocol":"{{auth}}","auth_key":"{{Encrypt(agent, "authpass1")}}","priv_protocol":"{{priv}}","priv_key":"{{Encrypt(agent, "privpass1")}}"}""";
        var envelope = Phoenix.Deserialize($$"""
            {"topic":"device:{{TestAgent.DeviceUuid}}","event":"oid_check_request","ref":"5","payload":{"request_id":7,
             "uri":"udp://127.0.0.1:{{port}}","timeout":1,"version":"{{version}}","oid":"{{oid}}","community":"{{community}}","snmpv3_settings":{{v3}} } }
            """)!;
        var context = new ConsumeContext(envelope);
        // The handler is picked among all realtime handlers by matching its EventName to the
        // envelope's event.
        var handler = agent.Resolve<IEnumerable<IRealtimeChannelHandler>>().Single(h => h.EventName == envelope.Event);
        await handler.HandleAsync(context);
        // Exactly one reply is expected, and it must be an oid_check_response carrying an
        // SnmpLiveReply.
        var (name, body) = Assert.Single(context.Replies);
        Assert.Equal("oid_check_response", name);
        return Assert.IsType<SnmpLiveReply>(body);
    }

    /// <summary>The channel's edge: reads the real envelope and records the replies.</summary>
    sealed class ConsumeContext(PhoenixEnvelope envelope) : IConsumeContext
    {
        /// <summary>
        /// Replies are recorded here instead of being sent, so the test can inspect them.
        /// </summary>
        public List<(string Name, object? Body)> Replies { get; } = [];
        public T GetMessage<T>() where T : class => envelope.To<T>();
        public Task RespondAsync<T>(string name, T body) where T : class { Replies.Add((name, body)); return Task.CompletedTask; }
    }
}

/*
 * Pins down the JSON wire format set by BrinefenJsonSerializerOptions.Create. Payloads use the
 * data contract's wire names, enums travel by name (script type Bash as "sh"), and numbers may
 * arrive quoted but are written back bare. Policy documents deserialize into BrinefenOptions and
 * are read through IBrinefenOptions. Duplicate event log policies compare equal there, and a time
 * window that cannot be parsed becomes null. The last test reads a number into a string under a
 * culture whose decimal separator is a comma.
 */
using System.Globalization;
using System.Text.Json;
using Brinefen.Agent.Api.Contracts;
using Brinefen.Agent.Configuration.Models;
using Brinefen.Agent.DataModels.Contracts.Scripting;
using Brinefen.Agent.DataModels.Interfaces.ActionQueue;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using Brinefen.Agent.DataModels.Interfaces.Scripting;
using Brinefen.Agent.Json;
using Xunit;

namespace Brinefen.Agent.Tests;

public class JsonWireTests
{
    [Fact]
    public void DataContractRoundTripsUnderMemberNamesWithEnumNamesAndStringNumbers()
    {
        var options = BrinefenJsonSerializerOptions.Create();
        // The ids arrive as strings ("7" and "3"), so the options must read quoted numbers into
        // numeric properties.
        const string json = """{"id":"7","name":"RunScript","parameters":{"script_id":"3","script_type":"sh","script_run_as":"User","script_name":"hello"}}""";

        var evt = JsonSerializer.Deserialize<ActionQueueEvent>(json, options)!;
        var settings = evt.ParametersAs<ScriptSettings>()!;

        Assert.Equal(7, evt.Id);
        Assert.Equal(ActionQueueEventName.RunScript, evt.Name);
        Assert.Equal(3, settings.Id);
        Assert.Equal(ScriptType.Bash, settings.Type);
        Assert.Equal(RunAsOption.User, settings.RunAs);

        var written = JsonSerializer.Serialize(settings, options);
        // On output the id is a bare number and properties appear only under their contract names,
        // so "Name" must be absent even though script_name is written.
        Assert.Contains("\"script_id\":3", written);
        Assert.Contains("\"script_type\":\"sh\"", written);
        Assert.Contains("\"script_run_as\":\"User\"", written);
        Assert.DoesNotContain("\"Name\"", written);
    }

    [Fact]
    public void PolicyListsReadThroughTheirInterfacesEqualEventLogPoliciesHashAlikeAndABadWindowIsNull()
    {
        // The two event_log entries are identical, so the hash set shrinks to one only if equality
        // and hashing agree. The value "soon" is not a time, which makes the window unreadable.
        const string json = """
            {"event_log":[{"name":"sec","queries":[{"event_id":"4625"}]},{"name":"sec","queries":[{"event_id":"4625"}]}],
             "process_monitors":[{"name":"web","processes":[{"name":"nginx"}]}],"service_monitors":[{"name":"ssh","services":[{"name":"sshd"}]}],
             "application_management_policy":{"schedule":{"window":{"start":"soon","end":"10:00"},"interval":"2"}}}
            """;

        var policy = JsonSerializer.Deserialize<BrinefenOptions>(json, BrinefenJsonSerializerOptions.Create())!;
        IBrinefenOptions options = policy;

        // The lists are read through the interface, so the nested collections must be exposed
        // there and not only on the concrete class.
        Assert.Single(options.ProcessMonitors![0].Processes);
        Assert.Single(options.ServiceMonitors![0].Services);
        Assert.Single(options.EventLogPolicies!.ToHashSet());
        Assert.Null(policy.ApplicationManagementPolicy.Schedule.Window);
        // Interval stays the string "2", exactly as sent.
        Assert.Equal("2", policy.ApplicationManagementPolicy.Schedule.Interval);
    }

    [Fact]
    public void FractionalNumberReadIntoAStringKeepsItsDotUnderACommaCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes one and a half as 1,5, so a culture-sensitive conversion would fail here;
        // finally restores the previous culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { Assert.Equal("1.5", JsonSerializer.Deserialize<string>("1.5", BrinefenJsonSerializerOptions.Create())); }
        finally { CultureInfo.CurrentCulture = culture; }
    }
}

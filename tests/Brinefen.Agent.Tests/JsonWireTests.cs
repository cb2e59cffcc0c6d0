using System.Globalization;
using System.Text.Json;
using Brinefen.Agent.Api.Contracts;
using Brinefen.Agent.DataModels.Contracts.Scripting;
using Brinefen.Agent.DataModels.Interfaces.ActionQueue;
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
        const string json = """{"id":"7","name":"RunScript","parameters":{"script_id":"3","script_type":"sh","script_run_as":"User","script_name":"hello"}}""";

        var evt = JsonSerializer.Deserialize<ActionQueueEvent>(json, options)!;
        var settings = evt.ParametersAs<ScriptSettings>()!;

        Assert.Equal(7, evt.Id);
        Assert.Equal(ActionQueueEventName.RunScript, evt.Name);
        Assert.Equal(3, settings.Id);
        Assert.Equal(ScriptType.Bash, settings.Type);
        Assert.Equal(RunAsOption.User, settings.RunAs);

        var written = JsonSerializer.Serialize(settings, options);
        Assert.Contains("\"script_id\":3", written);
        Assert.Contains("\"script_type\":\"sh\"", written);
        Assert.Contains("\"script_run_as\":\"User\"", written);
        Assert.DoesNotContain("\"Name\"", written);
    }

    [Fact]
    public void FractionalNumberReadIntoAStringKeepsItsDotUnderACommaCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { Assert.Equal("1.5", JsonSerializer.Deserialize<string>("1.5", BrinefenJsonSerializerOptions.Create())); }
        finally { CultureInfo.CurrentCulture = culture; }
    }
}

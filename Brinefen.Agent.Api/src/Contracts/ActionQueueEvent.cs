using System.Runtime.Serialization;
using System.Text.Json;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.ActionQueue;
using Brinefen.Agent.Json;

namespace Brinefen.Agent.Api.Contracts;

[DataContract]
public class ActionQueueEvent : IActionQueueEvent
{
    [DataMember(Name="id")] public long Id { get; set; }
    [DataMember(Name = "name")] public ActionQueueEventName Name { get; set; }
        
    /// <summary>
    ///     For the ActionResponse, this is either the Command or the CommandString.
    /// </summary>
    [DataMember(Name = "parameters")]
    public JsonElement Parameters { get; set; }

    /// <summary>
    /// Returns null instead of throwing when the parameters cannot be turned into T; the error is
    /// logged with the event name and id.
    /// </summary>
    public T? ParametersAs<T>() where T : class, new()
    {
        // Uses the default shared options, not the ones configured on the Flurl request.
        var serializerOptions = BrinefenJsonSerializerOptions.Create();

        try
        {
            if (Name != ActionQueueEventName.update_available)
            {
                //Don't log the payload for update_available, since it causes a lock of the log file.
                Log.Debug("Action payload: {@parameters}", Parameters);
            }

            // The raw text is re-parsed so that the shared options, such as enum handling, apply.
            return JsonSerializer.Deserialize<T>(Parameters.GetRawText(), serializerOptions);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error parsing parameters of ActionResponse ({Name}, {Id}).", Name, Id);
            return null;
        }
    }
}

/*
 * Serializable report of a script run for one device. It holds the script id, the output text, a
 * status string and the trigger type, details and source id.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Scripting;
using Brinefen.Agent.DataModels.Interfaces.Setup;

namespace Brinefen.Agent.DataModels.Contracts.Scripting.Contracts;

[DataContract]
public class ScriptExecutionResultPayload : IScriptExecutionResultPayload, IComputerUuidService{
	[DataMember(Name = "device_uuid")]
	public string Uuid{ get; set; }

	[DataMember(Name = "script_id")]
	public int ScriptId{ get; set; }

	/// <summary>
	/// The script output travels under "script_body", the same wire name that ScriptSettings uses
	/// for the script text.
	/// </summary>
	[DataMember(Name = "script_body")]
	public string ScriptOutput{ get; set; }

	[DataMember(Name = "status")]
	public string Status{ get; set; }

	[DataMember(Name = "trigger_type")]
	public string TriggerType{ get; set; }

	[DataMember(Name = "trigger_details")]
	public string TriggerDetails{ get; set; }

	/// <summary>
	/// Nullable, and sent as "trigger_source_id", like the matching member in ScriptSettings.
	/// </summary>
	[DataMember(Name = "trigger_source_id")]
	public int? TriggerSourceId{ get; set; }
}

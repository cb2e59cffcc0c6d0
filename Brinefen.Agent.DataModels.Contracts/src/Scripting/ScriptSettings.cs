/*
 * Serializable script definition read from snake_case names. It holds the id, the script type, the
 * run-as mode, the run-time cap in minutes, the name, the body text, the required files and the
 * trigger details.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Scripting;

namespace Brinefen.Agent.DataModels.Contracts.Scripting;

[DataContract]
public class ScriptSettings{
	[DataMember(Name = "script_id")]
	public int Id{ get; set; }

	[DataMember(Name = "script_type")]
	public ScriptType Type{ get; set; }

	[DataMember(Name = "script_run_as")]
	public RunAsOption RunAs{ get; set; }

	/// <summary>
	/// Whole minutes as an int. No range check is made here.
	/// </summary>
	[DataMember(Name = "script_max_run_minutes")]
	public int MaxRunMinutes{ get; set; }

	[DataMember(Name = "script_name")]
	public string Name{ get; set; }

	[DataMember(Name = "script_body")]
	public string Body{ get; set; }

	/// <summary>
	/// Null when the message omits "required_files", because nothing initializes this list.
	/// </summary>
	[DataMember(Name = "required_files")]
	public List<RequiredFile> RequiredFiles{ get; set; }

	/// <summary>
	/// These trigger members use the same wire names and types as in ScriptExecutionResultPayload.
	/// </summary>
	[DataMember(Name = "trigger_type")]
	public string TriggerType{ get; set; }

	[DataMember(Name = "trigger_details")]
	public string TriggerDetails{ get; set; }

	[DataMember(Name = "trigger_source_id")]
	public int? TriggerSourceId{ get; set; }
}

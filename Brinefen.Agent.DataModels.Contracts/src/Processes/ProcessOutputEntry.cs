/*
 * One line of process output tagged with its kind. The debugger display shows both the kind and
 * the text, while ToString returns only the text.
 */
using Brinefen.Agent.DataModels.Interfaces.Processes;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Brinefen.Agent.DataModels.Contracts.Processes;

[DebuggerDisplay("{" + nameof(Kind) + "} {" + nameof(Text) + "}")]
[DataContract]
public class ProcessOutputEntry : IProcessOutputEntry{
	[DataMember]
	public ProcessOutputEntryKind Kind{ get; set; }

	[DataMember]
	public string Text{ get; set; }

	public override string ToString()
	{
		return Text;
	}

}

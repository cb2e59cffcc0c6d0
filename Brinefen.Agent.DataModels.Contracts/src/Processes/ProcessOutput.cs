/*
 * Serializable list of process output entries, with a renderer that writes each entry as one line.
 * Error and exception lines get a different prefix from the other lines.
 */
using Brinefen.Agent.DataModels.Interfaces.Processes;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Brinefen.Agent.DataModels.Contracts.Processes;

[DataContract]
public class ProcessOutput : IProcessOutput{
	/// <summary>
	/// One shared instance for every caller that uses it, including the ProcessResult factories.
	/// Its Entries list can still be changed, and any change is seen by all of those callers.
	/// </summary>
	public static readonly ProcessOutput Empty = new();

	[DataMember]
	public List<ProcessOutputEntry> Entries{ get; set; } = new();

	IReadOnlyList<IProcessOutputEntry> IProcessOutput.Entries => Entries;

	/// <summary>
	/// Appends to the given builder and returns that builder, so calls can be chained. For example,
	/// an Output entry "a" and an Error entry "b" with errorPrefix "error&gt; " produce "a" and
	/// then "error&gt; b", each on its own line.
	/// </summary>
	public StringBuilder ToString(StringBuilder builder, string normalPrefix = "", string errorPrefix = "")
	{
		foreach (var line in Entries){
			// Every kind other than Error or Exception, including Output, takes the normal prefix.
			if (line.Kind is not (ProcessOutputEntryKind.Error or ProcessOutputEntryKind.Exception)){
				builder.Append(normalPrefix).AppendLine(line.Text);
			} else{
				builder.Append(errorPrefix).AppendLine(line.Text);
			}
		}

		return builder;
	}
}

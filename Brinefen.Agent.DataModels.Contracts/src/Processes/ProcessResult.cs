/*
 * Serializable outcome of running a process. It holds whether the process exited, the exit code or
 * failure message, and the captured output. Text renderers combine these parts, and the factories
 * snapshot a ProcessOutputBuilder into Output.
 */
using Brinefen.Agent.DataModels.Interfaces.Processes;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Brinefen.Agent.DataModels.Contracts.Processes;

[DataContract]
public class ProcessResult : IProcessResult{
	/// <summary>
	/// True as soon as any entry is Error or Exception. An empty output gives false.
	/// </summary>
	public bool HadErrors => Output.Entries.Any(t => t.Kind is ProcessOutputEntryKind.Error or ProcessOutputEntryKind.Exception);

	/// <summary>
	/// Reads as (HasExited &amp;&amp; ExitCode is 0 or 1) ? cast : Unknown. An exited process with
	/// code 1 maps to (ProcessResultStatus)1. Code 2, or a process that never exited, gives
	/// Unknown.
	/// </summary>
	public ProcessResultStatus Status => HasExited && ExitCode is 0 or 1 ? (ProcessResultStatus) ExitCode : ProcessResultStatus.Unknown;

	[DataMember]
	public bool HasExited{ get; set; }

	/// <summary>
	/// Starts at -1, and CreateFailed leaves it there.
	/// </summary>
	[DataMember]
	public int ExitCode{ get; set; } = -1;

	[DataMember]
	public string ErrorMessage{ get; set; }

	[DataMember]
	public IProcessOutput Output{ get; set; } = new ProcessOutput();

	internal IReadOnlyList<IProcessOutputEntry> Lines => Output.Entries;

	public override string ToString()
	{
		var builder = new StringBuilder();

		// The header depends only on HasExited, so ExitCode is shown only for processes that
		// exited.
		builder.AppendLine(HasExited
			? $"The process exited with exit code '{ExitCode}'."
			: $"The process failed to run: '{ErrorMessage}'");

		Output.ToString(builder);

		return builder.ToString();
	}

	public string ToAllOutput()
	{
		// ErrorMessage is appended after the output. When it is null, AppendLine adds only a line
		// break.
		return Output.ToString(new StringBuilder()).AppendLine(ErrorMessage).ToString();
	}

	public string ToAllOutputWithPrefix()
	{
		// Only Error and Exception entries get the "error> " prefix. Normal lines stay unprefixed.
		return Output.ToString(new StringBuilder(), errorPrefix: "error> ").AppendLine(ErrorMessage).ToString();
	}

	/// <summary>
	/// Without a builder, the result uses the shared ProcessOutput.Empty. With one, GetOutput wraps
	/// the builder's own entry list, so lines added to the builder later also show up in this
	/// result.
	/// </summary>
	public static ProcessResult CreateCompleted(int exitCode, ProcessOutputBuilder? output = null)
	{
		return new ProcessResult
		{
			HasExited = true,
			ExitCode = exitCode,
			Output = output?.GetOutput() ?? ProcessOutput.Empty
		};
	}

	public static ProcessResult CreateFailed(string errorMessage, ProcessOutputBuilder? output = null)
	{
		return new ProcessResult
		{
			HasExited = false,
			ErrorMessage = errorMessage,
			Output = output?.GetOutput() ?? ProcessOutput.Empty
		};
	}
}

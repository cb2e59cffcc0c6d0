/*
 * Plain result of one script run. It holds the output text, the exit code, the elapsed time and an
 * optional error message.
 */
using System;
using Brinefen.Agent.DataModels.Interfaces.Scripting;

namespace Brinefen.Agent.DataModels.Contracts.Scripting;

public class ScriptExecutionResult : IScriptExecutionResult
{
	public string Output { get; set; }
	public int ExitCode { get; set; }
	public TimeSpan Duration { get; set; }
	public string? ErrorMessage { get; set; }
}

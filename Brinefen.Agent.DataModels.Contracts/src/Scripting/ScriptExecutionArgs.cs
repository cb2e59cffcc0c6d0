/*
 * Plain, non-serialized arguments for one script run. They hold the path, the arguments, the
 * run-as option, an optional time limit and a title.
 */
using Brinefen.Agent.DataModels.Interfaces.Scripting;
using System;

namespace Brinefen.Agent.DataModels.Contracts.Scripting;

public class ScriptExecutionArgs : IScriptExecutionArgs{
	public string Path{ get; set; }
	public string Arguments{ get; set; }
	public RunAsOption AsUser{ get; set; }
	public TimeSpan? MaxDuration{ get; set; }
	public string Title{ get; set; }
}

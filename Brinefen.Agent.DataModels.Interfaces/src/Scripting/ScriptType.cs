using System.Runtime.Serialization;

namespace Brinefen.Agent.DataModels.Interfaces.Scripting;

/// <summary>Script kind; the EnumMember value is the wire name and the file extension.</summary>
public enum ScriptType
{
    [EnumMember(Value = "sh")]
    Bash
}

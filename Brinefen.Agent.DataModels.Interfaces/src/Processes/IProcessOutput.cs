using System.Text;

namespace Brinefen.Agent.DataModels.Interfaces.Processes;

public interface IProcessOutput
{
    IReadOnlyList<IProcessOutputEntry> Entries { get; }

    /// <summary>Appends each line to the builder, error and exception lines after errorPrefix, the others after normalPrefix.</summary>
    StringBuilder ToString(StringBuilder builder, string normalPrefix = "", string errorPrefix = "");
}

/*
 * One line of process output, tagged as normal output, error or exception text.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Processes;

public interface IProcessOutputEntry
{
    ProcessOutputEntryKind Kind { get; }
    string Text { get; }
}

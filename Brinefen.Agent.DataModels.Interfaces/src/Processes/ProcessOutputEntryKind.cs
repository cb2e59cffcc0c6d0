/*
 * Kind of an output entry; Error and Exception entries get the error prefix in
 * IProcessOutput.ToString.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Processes;

public enum ProcessOutputEntryKind
{
    Output,
    Error,
    Exception
}

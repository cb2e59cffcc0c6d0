/*
 * Agent state holding the Splashtop state and IgnoreVersionUpTo, which is null when no version is
 * set.
 */
using Brinefen.Agent.DataModels.Interfaces.Splashtop;

namespace Brinefen.Agent.DataModels.Interfaces.Configuration;

public interface IStateConfig
{
    ISplashtopState SplashtopState { get; set; }
    Version? IgnoreVersionUpTo { get; set; }
}

/*
 * Agent state kept in state.json under the settings path: the last user, an IgnoreVersionUpTo
 * version and Splashtop state. Each property reads or writes the shared payload in memory; the
 * file changes only when Save is called.
 */
using System ;
using Serilog ;
using Brinefen.Agent.Configuration.Interfaces ;
using Brinefen.Agent.Configuration.Models ;
using Brinefen.Agent.DataModels.Contracts.Splashtop ;
using Brinefen.Agent.DataModels.Interfaces.Configuration ;
using Brinefen.Agent.DataModels.Interfaces.IO ;
using Brinefen.Agent.DataModels.Interfaces.Splashtop ;

namespace Brinefen.Agent.Configuration.Services ;

public class StateConfigService : ConfigServiceBase<StateConfig> , IStateConfigService
{
    public StateConfigService(ILogger logger, IEnvironment environment, IFileSystemTools fileSystemTools)
        : base("state.json", logger, environment, fileSystemTools) { }

    public string LastUser
    {
        get => Payload.LastUser ;
        set => Payload.LastUser = value ;
    }

    public Version? IgnoreVersionUpTo
    {
        get => Payload.IgnoreVersionUpTo ;
        set => Payload.IgnoreVersionUpTo = value ;
    }

    public ISplashtopState SplashtopState
    {
        get => Payload.SplashtopState ;
        // Throws InvalidCastException for any ISplashtopState other than SplashtopState; null
        // passes.
        set => Payload.SplashtopState = (SplashtopState)value ;
    }
}

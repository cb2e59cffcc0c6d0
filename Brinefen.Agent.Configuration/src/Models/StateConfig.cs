/*
 * Stores agent state: the last user, a version to ignore up to, and Splashtop state, which the
 * interface exposes as ISplashtopState while the class keeps the concrete SplashtopState.
 */
using System;
using Brinefen.Agent.DataModels.Contracts.Splashtop;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.Splashtop;

namespace Brinefen.Agent.Configuration.Models;

public class StateConfig : IStateConfig
{
    public string? LastUser { get; set; }

    ISplashtopState IStateConfig.SplashtopState 
    { 
        get => SplashtopState; 
        // The setter casts, so a non-null value of another ISplashtopState implementation throws
        // InvalidCastException.
        set => SplashtopState = (SplashtopState)value; 
    }
    
    /// <summary>
    /// Starts as a new instance, so it is not null until replaced.
    /// </summary>
    public SplashtopState SplashtopState { get; set; } = new();

    public Version? IgnoreVersionUpTo { get; set; }
}

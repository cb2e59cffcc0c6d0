/*
 * Declares a delegate type for callbacks that take no arguments and return nothing.
 */
using Serilog;

namespace Brinefen.Agent.Features.SyncEngine;

public delegate void ParameterlessTimerCallback();

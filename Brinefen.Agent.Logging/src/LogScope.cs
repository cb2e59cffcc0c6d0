using System.Diagnostics;
using Serilog;
using Serilog.Context;

namespace Brinefen.Agent.Logging;

/// <summary>
/// A logging scope named after its caller: pushes the name into Serilog's LogContext as "Scope",
/// logs an opening line unless withHeader is false, and the elapsed time on dispose when withTiming
/// is true.
/// </summary>
public sealed class LogScope : IDisposable
{
    private readonly string _name;
    private readonly IDisposable _property;
    private readonly Stopwatch? _timing;

    private LogScope(string name, bool withHeader, bool withTiming)
    {
        _name = name;
        _property = LogContext.PushProperty("Scope", name);
        _timing = withTiming ? Stopwatch.StartNew() : null;
        if (withHeader)
            Log.Debug("[{Scope}] started", name);
    }

    public static LogScope Push(string? name = null, bool withHeader = true, bool withTiming = false)
        => new(name ?? Caller(), withHeader, withTiming);

    public static LogScope Push(bool withHeader) => new(Caller(), withHeader, false);

    /// <summary>"Type.Method" of the code that called Push, looking through async state machines.</summary>
    private static string Caller()
    {
        var method = new StackFrame(2).GetMethod();
        var type = method?.DeclaringType;
        var name = method?.Name;
        if (type != null && type.Name.StartsWith('<'))
        {
            name = type.Name[1..type.Name.IndexOf('>')];
            type = type.DeclaringType;
        }
        return $"{type?.Name}.{name}";
    }

    public void Dispose()
    {
        if (_timing != null)
            Log.Debug("[{Scope}] finished in {ElapsedMs} ms", _name, _timing.ElapsedMilliseconds);
        _property.Dispose();
    }
}

/*
 * Reports an application version string, trying the entry assembly first, then the given type's
 * assembly, and finally returning "unknown".
 */
using System;
using System.Reflection;

namespace Agent.Common.Extensions;

public static class AssemblyVersionExtensions
{
    public static string GetApplicationVersion(this Type type)
    {
        return Assembly.GetEntryAssembly()?.GetName().Version?.ToString()
               ?? type.Assembly.GetName().Version?.ToString()
               ?? "unknown";
    }
}

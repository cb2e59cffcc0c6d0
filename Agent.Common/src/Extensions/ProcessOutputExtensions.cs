/*
 * Renders process output to a string through the output's own StringBuilder-based ToString
 * overload, passing empty strings for both text arguments.
 */
using System.Text;
using Brinefen.Agent.DataModels.Interfaces.Processes;

namespace Agent.Common.Extensions;

public static class ProcessOutputExtensions
{
    public static string PrettyPrint(this IProcessOutput output)
    {
        var sb = new StringBuilder();

        output.ToString(sb, "", "");

        return sb.ToString();
    }
}

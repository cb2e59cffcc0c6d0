using System.Globalization;

namespace Brinefen.Agent.Extensions.System;

public static class DateTimeExtensions
{
    /// <summary>ISO 8601 text: "yyyy-MM-ddTHH:mm:ss" with the offset, or the date alone.</summary>
    public static string ToIso8601(this DateTime value, bool includeTime = true)
        => value.ToString(includeTime ? "yyyy-MM-dd'T'HH:mm:ssK" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
}

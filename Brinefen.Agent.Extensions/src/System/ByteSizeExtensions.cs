/*
 * Converts byte counts to gibibytes: long input is truncated to whole units, while ulong input
 * keeps the fraction.
 */
namespace Brinefen.Agent.Extensions.System;

public static class ByteSizeExtensions
{
    private const double BytesPerGb = 1024d * 1024 * 1024;

    /// <summary>Whole gigabytes (GiB), rounded down.</summary>
    public static long ToGb(this long bytes) => (long)(bytes / BytesPerGb);

    public static double ToGb(this ulong bytes) => bytes / BytesPerGb;
}

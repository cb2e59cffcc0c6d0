/*
 * Turns a disk's total and free byte counts into whole-GB strings and a free-space percentage. It
 * computes all three once in the constructor and exposes them as read-only values.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;
using Brinefen.Agent.Extensions.System;

namespace Brinefen.Agent.Services.SystemInformation.Contracts;

[DataContract]
public class DiskSpaceInfo : IDiskSpaceInfo
{
    public DiskSpaceInfo() {}
    public DiskSpaceInfo(long totalBytes, long freeBytes)
    {
        // A zero or negative total falls into the else branch and reports all zeros, whatever
        // freeBytes holds.
        if (totalBytes > 0)
        {
            long totalGb = totalBytes.ToGb();
            long availableGb = freeBytes.ToGb();
            SizeGb = totalGb.ToString();
            FreeGb = availableGb.ToString();
            // The percent comes from the converted GB values, not raw bytes, and the int cast
            // truncates: 2 free of 3 gives 66.67, stored as 66. The guard avoids dividing by zero
            // when the total converts to 0.
            FreePercent = totalGb > 0 ? (int) ((double) availableGb / totalGb * 100) : 0;
        }
        else
        {
            SizeGb = "0";
            FreeGb = "0";
            FreePercent = 0;
        }
        
    }
    [DataMember(Name = "free_gb")]
    public string FreeGb { get; }
    [DataMember(Name = "free_percent")]
    public int? FreePercent { get; }
    [DataMember(Name = "size_gb")]
    public string SizeGb { get; }
}

/*
 * Classifies the running operating system into an OsType and a version. Linux is checked first and
 * detailed from os-release fields. Windows and macOS take the runtime's OS version string, and any
 * other platform gets Unknown with an empty version. On Linux, an unrecognized ID falls back to
 * the ID_LIKE family, and only that result sets DistroId and IsFamilyCompatible.
 */
using Agent.Common.Models;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation;
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Agent.Common.Services;

/// <summary>
/// Service for detecting operating system information
/// </summary>
public class OsDetectionService : IOsDetectionService
{
    /// <summary>
    /// Gets the current operating system information
    /// </summary>
    /// <returns>OS information including type and version</returns>
    public IOsInfo GetOsInfo()
    {
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
        {
            return GetLinuxInfo();
        }
        
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
        {
            return new OsInfo{
                Type = OsType.Windows,
                Version = Environment.OSVersion.VersionString,
            };
        }
        
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
        {
            return new OsInfo{
                Type = OsType.MacOs,
                Version = Environment.OSVersion.VersionString,
            };
        }
        
        // Only reached on platforms matching none of the three checks; callers get an empty
        // version, not null.
        return new OsInfo
        {
            Type = OsType.Unknown,
            Version = string.Empty
        };
    }
    
    /// <summary>
    /// Gets Linux-specific OS information by reading /etc/os-release
    /// </summary>
    /// <returns>Linux OS information</returns>
    private IOsInfo GetLinuxInfo()
    {
        return GetLinuxInfoFromPath("/etc/os-release");
    }

    /// <summary>
    /// Gets Linux-specific OS information from a specified path
    /// </summary>
    /// <param name="osReleasePath">Path to the os-release file</param>
    /// <returns>Linux OS information</returns>
    protected IOsInfo GetLinuxInfoFromPath(string osReleasePath)
    {
        try
        {
            var lines = File.ReadAllLines(osReleasePath);
            var id = string.Empty;
            var idLike = string.Empty;
            var versionId = string.Empty;
            
            foreach (var line in lines)
            {
                // Checking "ID=" does not also catch ID_LIKE or VERSION_ID, since those lines
                // start with other text; a repeated key keeps its last value.
                if (line.StartsWith("ID=", StringComparison.OrdinalIgnoreCase))
                {
                    var val = line["ID=".Length..];
                    // Quotes are stripped and the ID lowercased, so ID="Ubuntu" becomes ubuntu;
                    // VERSION_ID keeps its case.
                    id = val.Trim('"').ToLower();
                }
                else if (line.StartsWith("ID_LIKE=", StringComparison.OrdinalIgnoreCase))
                {
                    var val = line["ID_LIKE=".Length..];
                    idLike = val.Trim('"').ToLower();
                }
                else if (line.StartsWith("VERSION_ID=", StringComparison.OrdinalIgnoreCase))
                {
                    var val = line["VERSION_ID=".Length..];
                    versionId = val.Trim('"');
                }
            }
            
            // Only exact IDs are mapped; any other value, including an empty one when no ID line
            // exists, becomes the generic Linux type.
            var type = id switch
            {
                "debian" => OsType.Debian,
                "ubuntu" => OsType.Ubuntu,
                "redhat" or "rhel" => OsType.Rhel,
                "fedora" => OsType.Fedora,
                "centos" => OsType.CentOs,
                "alpine" => OsType.Alpine,
                _ => OsType.Linux
            };
            
            // If unrecognized ID, check ID_LIKE for a parent OS family
            if (type == OsType.Linux && !string.IsNullOrEmpty(idLike))
            {
                // Example: ID=mydistro with ID_LIKE="rhel fedora" yields Rhel, Version from
                // VERSION_ID, DistroId mydistro and IsFamilyCompatible true.
                var resolved = ResolveTypeFromIdLike(idLike);
                if (resolved != null)
                {
                    return new OsInfo
                    {
                        Type = resolved.Value,
                        Version = versionId,
                        DistroId = id,
                        IsFamilyCompatible = true
                    };
                }
            }
            
            // Also covers Linux with no usable ID_LIKE; here DistroId and IsFamilyCompatible keep
            // their defaults.
            return new OsInfo
            {
                Type = type,
                Version = versionId
            };
        }
        catch
        {
            // Any failure, such as a missing or unreadable file, gives generic Linux with the
            // version text Unknown.
            return new OsInfo
            {
                Type = OsType.Linux,
                Version = "Unknown"
            };
        }
    }
    
    /// <summary>
    /// Resolves an OsType from the ID_LIKE field values.
    /// ID_LIKE contains space-separated values like "rhel fedora" or "debian".
    /// </summary>
    private static OsType? ResolveTypeFromIdLike(string idLike)
    {
        // Order decides ties: "ubuntu debian" gives Ubuntu because ubuntu is tested first, and
        // fedora or centos map to Rhel, not to their own types. Contains matches substrings, so a
        // value that merely includes rhel also counts.
        if (idLike.Contains("rhel") || idLike.Contains("fedora") || idLike.Contains("centos"))
            return OsType.Rhel;
        if (idLike.Contains("ubuntu"))
            return OsType.Ubuntu;
        if (idLike.Contains("debian"))
            return OsType.Debian;
        return null;
    }
}

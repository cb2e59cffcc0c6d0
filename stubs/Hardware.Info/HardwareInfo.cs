// Stand-in for the Hardware.Info library: a small replacement of the members Brinefen.Agent.Services.SystemInformation calls, reading Linux's /proc and /sys. Written for this project.
// This file: the HardwareInfo class, with the machine-wide parts (system, board, BIOS, memory total, CPUs, OS)
// and the small file helpers. Nothing throws when a file is missing: missing values become "" or 0.
using System.Diagnostics;
using System.Globalization;

namespace Hardware.Info;

public partial class HardwareInfo : IHardwareInfo
{
    /// <summary>
    /// Each Refresh method here replaces its list or object with one built fresh from Linux files
    /// under /proc, /sys and /etc, and fills only a few fields of each item. The library's other
    /// lists, such as batteries, monitors and sound devices, have no counterpart in this stub.
    /// </summary>
    private const string DmiDir = "/sys/class/dmi/id/";

    public List<ComputerSystem> ComputerSystemList { get; private set; } = new();
    public MemoryStatus MemoryStatus { get; private set; } = new();
    public List<Drive> DriveList { get; private set; } = new();
    public List<BIOS> BiosList { get; private set; } = new();
    public List<Motherboard> MotherboardList { get; private set; } = new();
    public List<CPU> CpuList { get; private set; } = new();
    public List<Memory> MemoryList { get; private set; } = new();
    public List<VideoController> VideoControllerList { get; private set; } = new();
    public List<NetworkAdapter> NetworkAdapterList { get; private set; } = new();
    public OS OperatingSystem { get; private set; } = new();

    public HardwareInfo() { }

    public void RefreshComputerSystemList()
    {
        ComputerSystemList = new List<ComputerSystem>
        {
            new()
            {
                Name = HostName(),
                Vendor = Read(DmiDir + "sys_vendor"),
                Caption = Read(DmiDir + "product_name"),
                Description = ChassisName(Read(DmiDir + "chassis_type")),
                IdentifyingNumber = Read(DmiDir + "product_serial"),
            }
        };
    }

    public void RefreshMotherboardList()
    {
        MotherboardList = new List<Motherboard>
        {
            new()
            {
                Manufacturer = Read(DmiDir + "board_vendor"),
                Product = Read(DmiDir + "board_name"),
                SerialNumber = Read(DmiDir + "board_serial"),
            }
        };
    }

    public void RefreshBIOSList()
    {
        // DMI gives MM/dd/yyyy; hand it on as yyyy-MM-dd so any culture's DateTime.TryParse reads it right.
        var date = Read(DmiDir + "bios_date");
        if (DateTime.TryParseExact(date, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
            date = d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        BiosList = new List<BIOS> { new() { ReleaseDate = date } };
    }

    public void RefreshMemoryStatus()
    {
        ulong total = 0;
        foreach (var line in ReadLines("/proc/meminfo"))
        {
            if (!line.StartsWith("MemTotal:", StringComparison.Ordinal)) continue;
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2 && ulong.TryParse(parts[1], out var kb)) total = kb * 1024; // value is in kB
            break;
        }
        // Only TotalPhysical is set, so AvailablePhysical and the other memory figures stay 0. The
        // library also fills these from /proc/meminfo, for example from MemAvailable.
        MemoryStatus = new MemoryStatus { TotalPhysical = total };
    }

    /// <summary>One entry per physical package (socket), or per distinct model where the kernel
    /// reports no "physical id" (e.g. ARM). The timing parameters are ignored.</summary>
    public void RefreshCPUList(bool includePercentProcessorTime, int millisecondsDelayBetweenTwoMeasurements, bool includePerformanceCounter)
    {
        var blocks = new List<Dictionary<string, string>>();
        var current = new Dictionary<string, string>();
        foreach (var line in ReadLines("/proc/cpuinfo").Append(""))
        {
            if (line.Trim().Length == 0)
            {
                if (current.Count > 0) blocks.Add(current);
                current = new Dictionary<string, string>();
                continue;
            }
            int colon = line.IndexOf(':');
            if (colon <= 0) continue;
            current.TryAdd(line[..colon].Trim(), line[(colon + 1)..].Trim());
        }

        // Lines outside the per-processor blocks (ARM puts "Hardware"/"Model" there).
        var global = blocks.Where(b => !b.ContainsKey("processor")).SelectMany(b => b)
            .GroupBy(kv => kv.Key).ToDictionary(g => g.Key, g => g.First().Value);

        var list = new List<CPU>();
        var seen = new HashSet<string>();
        foreach (var b in blocks.Where(b => b.ContainsKey("processor")))
        {
            string name = First(b, "model name", "cpu model", "cpu") ?? First(global, "Model", "Hardware", "model name") ?? "";
            string maker = First(b, "vendor_id", "vendor") ?? ArmImplementer(First(b, "CPU implementer")) ?? "";
            string key = b.TryGetValue("physical id", out var pkg) ? "pkg:" + pkg : "model:" + maker + "|" + name;
            // Each CPU gets only Manufacturer and Name, so core counts, clock speeds and load stay
            // at their defaults. The library fills these for Linux from /proc/cpuinfo and
            // /proc/stat.
            if (seen.Add(key)) list.Add(new CPU { Manufacturer = maker, Name = name });
        }
        CpuList = list;
    }

    public void RefreshOperatingSystem()
    {
        var values = new Dictionary<string, string>();
        var file = File.Exists("/etc/os-release") ? "/etc/os-release" : "/usr/lib/os-release";
        foreach (var line in ReadLines(file))
        {
            int eq = line.IndexOf('=');
            if (eq <= 0 || line.TrimStart().StartsWith('#')) continue;
            var v = line[(eq + 1)..].Trim();
            if (v.Length >= 2 && (v[0] == '"' || v[0] == '\'') && v[^1] == v[0]) v = v[1..^1].Replace("\\\"", "\"").Replace("\\\\", "\\");
            values[line[..eq].Trim()] = v;
        }
        OperatingSystem = new OS
        {
            Name = First(values, "PRETTY_NAME", "NAME") ?? "",
            VersionString = First(values, "VERSION_ID") ?? "",
        };
    }

    private static string HostName()
    {
        try { return System.Net.Dns.GetHostName(); }
        catch { return Environment.MachineName; }
    }

    // SMBIOS chassis types (System Enclosure, type 3).
    private static string ChassisName(string number) => number switch
    {
        "1" => "Other", "2" => "Unknown", "3" => "Desktop", "4" => "Low Profile Desktop", "5" => "Pizza Box",
        "6" => "Mini Tower", "7" => "Tower", "8" => "Portable", "9" => "Laptop", "10" => "Notebook",
        "11" => "Hand Held", "12" => "Docking Station", "13" => "All in One", "14" => "Sub Notebook",
        "15" => "Space-saving", "16" => "Lunch Box", "17" => "Main Server Chassis", "23" => "Rack Mount Chassis",
        "24" => "Sealed-case PC", "30" => "Tablet", "31" => "Convertible", "32" => "Detachable",
        "33" => "IoT Gateway", "34" => "Embedded PC", "35" => "Mini PC", "36" => "Stick PC",
        "" => "",
        _ => "Chassis type " + number,
    };

    private static string? ArmImplementer(string? id) => id?.ToLowerInvariant() switch
    {
        null => null,
        "0x41" => "ARM", "0x42" => "Broadcom", "0x43" => "Cavium", "0x46" => "Fujitsu", "0x48" => "HiSilicon",
        "0x4e" => "NVIDIA", "0x50" => "APM", "0x51" => "Qualcomm", "0x61" => "Apple", "0xc0" => "Ampere",
        _ => "CPU implementer " + id,
    };

    // ---- small helpers ----

    private static string? First(IReadOnlyDictionary<string, string> d, params string[] keys)
    {
        foreach (var k in keys)
            if (d.TryGetValue(k, out var v) && v.Length > 0) return v;
        return null;
    }

    /// <summary>File content trimmed, or "" when missing/unreadable.</summary>
    internal static string Read(string path)
    {
        try { return File.Exists(path) ? File.ReadAllText(path).Trim() : ""; }
        catch { return ""; }
    }

    internal static string[] ReadLines(string path)
    {
        try { return File.Exists(path) ? File.ReadAllLines(path) : []; }
        catch { return []; }
    }

    internal static ulong ReadULong(string path) => ulong.TryParse(Read(path), out var v) ? v : 0;

    internal static string[] Entries(string dir, string pattern = "*")
    {
        try { return Directory.Exists(dir) ? Directory.GetFileSystemEntries(dir, pattern).Order(StringComparer.Ordinal).ToArray() : []; }
        catch { return []; }
    }

    /// <summary>Follows symbolic links to the final path; the path itself when it is none.</summary>
    internal static string RealPath(string path)
    {
        try { return new FileInfo(path).ResolveLinkTarget(true)?.FullName ?? Path.GetFullPath(path); }
        catch { return path; }
    }

    /// <summary>Runs a program and returns its standard output, or "" when it is absent or fails.</summary>
    internal static string Run(string file, string arguments)
    {
        try
        {
            using var p = Process.Start(new ProcessStartInfo(file, arguments)
            {
                RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            });
            if (p is null) return "";
            var stdout = p.StandardOutput.ReadToEndAsync();
            _ = p.StandardError.ReadToEndAsync();
            if (!p.WaitForExit(5000)) { try { p.Kill(); } catch { } return ""; }
            return p.ExitCode == 0 ? stdout.Result : "";
        }
        catch { return ""; }
    }
}

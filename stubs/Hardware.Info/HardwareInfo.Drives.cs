// Stand-in for the Hardware.Info library: a small replacement of the members Brinefen.Agent.Services.SystemInformation calls, reading Linux's /proc and /sys. Written for this project.
// This file: drives (/sys/block, without loop/ram/zram/dm/md and other virtual devices), their partitions,
// and the volumes mounted on them (/proc/self/mountinfo, else /proc/mounts; sizes from statvfs via DriveInfo).
namespace Hardware.Info;

public partial class HardwareInfo
{
    public void RefreshDriveList()
    {
        var drives = new List<Drive>();
        var driveByDisk = new Dictionary<string, Drive>();
        var kindByDisk = new Dictionary<string, string>();
        var partitionByName = new Dictionary<string, Partition>();

        foreach (var dir in Entries("/sys/block"))
        {
            var disk = Path.GetFileName(dir);
            if (IsVirtualBlock(dir)) continue; // loop, ram, zram, dm-*, md*, ...
            var drive = new Drive { Size = ReadULong(dir + "/size") * 512, Manufacturer = DiskMaker(dir) };
            foreach (var part in Entries(dir, disk + "*").Where(p => File.Exists(p + "/partition"))
                         .OrderBy(p => ReadULong(p + "/partition")))
            {
                var partition = new Partition();
                drive.PartitionList.Add(partition);
                partitionByName[Path.GetFileName(part)] = partition;
            }
            drives.Add(drive);
            driveByDisk[disk] = drive;
            kindByDisk[disk] = disk.StartsWith("sr", StringComparison.Ordinal) ? "CD-ROM"
                : Read(dir + "/removable") == "1" ? "Removable" : "Fixed";
        }

        var done = new HashSet<string>(); // block devices already given a volume (bind mounts repeat them)
        foreach (var (majMin, source, target) in Mounts())
        {
            var block = BlockName(majMin, source);
            if (block is null || done.Contains(block) || !Directory.Exists(target)) continue;
            var leaf = PhysicalLeaf(block, 0);
            if (leaf is null) continue;
            var leafDir = RealPath("/sys/class/block/" + leaf);
            var disk = File.Exists(leafDir + "/partition") ? Path.GetFileName(Path.GetDirectoryName(leafDir)) ?? "" : leaf;
            if (!driveByDisk.TryGetValue(disk, out var drive)) continue;

            Volume volume;
            try
            {
                var info = new DriveInfo(target);
                volume = new Volume
                {
                    Description = kindByDisk[disk],
                    Size = (ulong)Math.Max(0, info.TotalSize),
                    FreeSpace = (ulong)Math.Max(0, info.AvailableFreeSpace),
                };
            }
            catch { continue; }

            if (!partitionByName.TryGetValue(leaf, out var partition))
            {
                // File system directly on the whole disk (no partition table).
                partition = new Partition();
                drive.PartitionList.Add(partition);
                partitionByName[leaf] = partition;
            }
            partition.VolumeList.Add(volume);
            done.Add(block);
        }

        DriveList = drives;
    }

    private static bool IsVirtualBlock(string sysBlockDir) =>
        RealPath(sysBlockDir).Contains("/devices/virtual/", StringComparison.Ordinal);

    private static string DiskMaker(string dir)
    {
        var vendor = Read(dir + "/device/vendor");
        var model = Read(dir + "/device/model");
        if (vendor.Length > 0 && vendor != "ATA") return vendor; // SATA disks report "ATA" as vendor
        return model.Length > 0 ? model : vendor;
    }

    /// <summary>(major:minor or null, source device, mount point) of every mount.</summary>
    private static IEnumerable<(string? MajMin, string Source, string Target)> Mounts()
    {
        var info = ReadLines("/proc/self/mountinfo");
        if (info.Length > 0)
        {
            foreach (var line in info)
            {
                // id parent major:minor root mount-point options [optional...] - fstype source super-options
                var f = line.Split(' ');
                int dash = Array.IndexOf(f, "-");
                if (f.Length < 5 || dash < 0 || dash + 2 >= f.Length) continue;
                yield return (f[2], Unescape(f[dash + 2]), Unescape(f[4]));
            }
            yield break;
        }
        foreach (var line in ReadLines("/proc/mounts"))
        {
            var f = line.Split(' ');
            if (f.Length >= 2) yield return (null, Unescape(f[0]), Unescape(f[1]));
        }
    }

    // Mount tables write space, tab, newline and backslash as \040, \011, \012, \134.
    private static string Unescape(string s) =>
        s.Replace("\\040", " ").Replace("\\011", "\t").Replace("\\012", "\n").Replace("\\134", "\\");

    /// <summary>The /sys/class/block name of a mount's device, or null when it is no block device.</summary>
    private static string? BlockName(string? majMin, string source)
    {
        if (majMin is not null && Directory.Exists("/sys/dev/block/" + majMin))
            return Path.GetFileName(RealPath("/sys/dev/block/" + majMin));
        if (!source.StartsWith("/dev/", StringComparison.Ordinal)) return null;
        var name = Path.GetFileName(RealPath(source));
        if (Directory.Exists("/sys/class/block/" + name)) return name;
        if (source.StartsWith("/dev/mapper/", StringComparison.Ordinal))
            foreach (var dm in Entries("/sys/block", "dm-*"))
                if (Read(dm + "/dm/name") == Path.GetFileName(source)) return Path.GetFileName(dm);
        return null;
    }

    /// <summary>The first real partition or disk under a (possibly stacked dm/md) block device.</summary>
    private static string? PhysicalLeaf(string name, int depth)
    {
        var dir = "/sys/class/block/" + name;
        if (!IsVirtualBlock(dir)) return name;
        if (depth > 8) return null;
        foreach (var slave in Entries(dir + "/slaves"))
            if (PhysicalLeaf(Path.GetFileName(slave), depth + 1) is { } leaf) return leaf;
        return null; // loop, ram, zram: no real device below
    }
}

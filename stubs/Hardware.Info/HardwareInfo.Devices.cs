// Stand-in for the Hardware.Info library: a small replacement of the members Brinefen.Agent.Services.SystemInformation calls, reading Linux's /proc and /sys. Written for this project.
// This file: memory modules (SMBIOS type 17 from /sys/firmware/dmi/entries), graphics devices (PCI class 0x03,
// /sys/class/drm) and network adapters (System.Net.NetworkInformation plus /sys/class/net, /proc/net/route).
using System.Buffers.Binary;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Hardware.Info;

public partial class HardwareInfo
{
    public void RefreshMemoryList()
    {
        var list = new List<Memory>();
        var entries = Entries("/sys/firmware/dmi/entries", "17-*")
            .OrderBy(e => int.TryParse(Path.GetFileName(e)[3..], out var n) ? n : int.MaxValue);
        foreach (var entry in entries)
        {
            byte[] raw;
            try { raw = File.ReadAllBytes(entry + "/raw"); }
            catch { continue; }
            if (raw.Length < 0x18 || raw[0] != 17) continue;
            int length = raw[1];
            ushort size = BinaryPrimitives.ReadUInt16LittleEndian(raw.AsSpan(0x0C));
            if (size == 0 || size == 0xFFFF) continue; // empty slot / unknown
            ulong bytes;
            if (size == 0x7FFF && length >= 0x20 && raw.Length >= 0x20)
                bytes = (ulong)(BinaryPrimitives.ReadUInt32LittleEndian(raw.AsSpan(0x1C)) & 0x7FFFFFFF) << 20; // extended size, MB
            else if ((size & 0x8000) != 0)
                bytes = (ulong)(size & 0x7FFF) << 10; // KB
            else
                bytes = (ulong)size << 20; // MB
            string maker = length > 0x17 ? DmiString(raw, length, raw[0x17]) : "";
            list.Add(new Memory { Manufacturer = maker, Capacity = bytes });
        }
        MemoryList = list;
    }

    // The strings of an SMBIOS structure follow its formatted part, each 0-terminated; index is 1-based.
    private static string DmiString(byte[] raw, int length, int index)
    {
        if (index == 0 || length >= raw.Length) return "";
        int pos = length;
        for (int i = 1; pos < raw.Length && raw[pos] != 0; i++)
        {
            int end = Array.IndexOf(raw, (byte)0, pos);
            if (end < 0) end = raw.Length;
            if (i == index) return Encoding.Latin1.GetString(raw, pos, end - pos).Trim();
            pos = end + 1;
        }
        return "";
    }

    public void RefreshVideoControllerList(bool refreshMonitorList = true)
    {
        var list = new List<VideoController>();
        var seen = new HashSet<string>();
        Dictionary<string, string>? lspci = null;
        foreach (var dev in Entries("/sys/bus/pci/devices"))
        {
            if (!Read(dev + "/class").StartsWith("0x03", StringComparison.OrdinalIgnoreCase)) continue; // display controller
            if (seen.Add(RealPath(dev))) list.Add(new VideoController { Name = PciName(dev, lspci ??= LspciNames()) });
        }
        // Graphics devices outside PCI (e.g. on ARM boards): named after their driver.
        foreach (var card in Entries("/sys/class/drm", "card*").Where(c => Regex.IsMatch(Path.GetFileName(c), @"^card\d+$")))
        {
            var dev = RealPath(card + "/device");
            if (!Directory.Exists(dev) || !seen.Add(dev)) continue;
            var name = File.Exists(dev + "/vendor") && File.Exists(dev + "/device")
                ? PciName(dev, lspci ??= LspciNames())
                : Path.GetFileName(RealPath(dev + "/driver"));
            list.Add(new VideoController { Name = name.Length > 0 && name != "driver" ? name : Path.GetFileName(dev) });
        }
        VideoControllerList = list;
    }

    /// <summary>PCI address (e.g. "0000:00:02.0") → "Vendor Device", from `lspci -mm -D`; empty without lspci.</summary>
    private static Dictionary<string, string> LspciNames()
    {
        var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var line in Run("lspci", "-mm -D").Split('\n'))
        {
            int space = line.IndexOf(' ');
            if (space <= 0) continue;
            var quoted = Regex.Matches(line, "\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToList();
            if (quoted.Count >= 3) names[line[..space]] = (quoted[1] + " " + quoted[2]).Trim();
        }
        return names;
    }

    private static string PciName(string dev, Dictionary<string, string> lspci)
    {
        var address = Path.GetFileName(RealPath(dev));
        if (lspci.TryGetValue(address, out var name) && name.Length > 0) return name;
        static string Id(string s) => s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? s[2..] : s;
        return $"PCI {Id(Read(dev + "/vendor"))}:{Id(Read(dev + "/device"))}";
    }

    /// <summary>The timing/throughput parameters are ignored; addresses, gateways, DNS and DHCP are always filled.</summary>
    public void RefreshNetworkAdapterList(bool includeBytesPerSec, bool includeNetworkAdapterConfiguration, int millisecondsDelayBetweenTwoMeasurements)
    {
        NetworkInterface[] interfaces;
        try { interfaces = NetworkInterface.GetAllNetworkInterfaces(); }
        catch { interfaces = []; }

        var gateways = DefaultGateways();
        Dictionary<string, string>? lspci = null;
        var list = new List<NetworkAdapter>();
        foreach (var ni in interfaces)
        {
            // Speed and the bytes-per-second fields are never set, so they stay 0 even when
            // includeBytesPerSec is true. The library measures those rates over the given delay.
            var adapter = new NetworkAdapter { Name = ni.Name };
            var sys = "/sys/class/net/" + ni.Name;
            try
            {
                var dev = sys + "/device";
                adapter.Description = File.Exists(dev + "/vendor") && File.Exists(dev + "/class")
                    ? PciName(dev, lspci ??= LspciNames())
                    : Directory.Exists(dev + "/driver") ? Path.GetFileName(RealPath(dev + "/driver")) : ni.Description;

                adapter.MACAddress = Read(sys + "/address");
                if (adapter.MACAddress.Length == 0) adapter.MACAddress = ni.GetPhysicalAddress().ToString();

                adapter.AdapterType = Read(sys + "/type") == "1"
                    ? (Directory.Exists(sys + "/wireless") || Directory.Exists(sys + "/phy80211") ? "Wireless" : "Ethernet 802.3")
                    : ni.NetworkInterfaceType.ToString();

                var props = ni.GetIPProperties();
                var unicast = props.UnicastAddresses.OrderBy(u => u.Address.AddressFamily == AddressFamily.InterNetwork ? 0 : 1).ToList();
                adapter.IPAddressList = unicast.Select(u => u.Address).ToList();
                adapter.IPSubnetList = unicast.Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(u => u.IPv4Mask).ToList();
                adapter.DefaultIPGatewayList = gateways.TryGetValue(ni.Name, out var gw) ? gw : new List<IPAddress>();
                adapter.DNSServerSearchOrderList = DnsServers(props);
                adapter.DHCPServer = DhcpServer(ni, props) ?? IPAddress.None;
            }
            catch
            {
                // keep what was gathered for this interface
            }
            list.Add(adapter);
        }
        NetworkAdapterList = list;
    }

    /// <summary>Interface → gateways of its default routes, from /proc/net/route (little-endian hex).</summary>
    private static Dictionary<string, List<IPAddress>> DefaultGateways()
    {
        var result = new Dictionary<string, List<IPAddress>>();
        foreach (var line in ReadLines("/proc/net/route").Skip(1))
        {
            var f = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length < 8 || f[1] != "00000000" || f[7] != "00000000") continue; // default route only
            if (!uint.TryParse(f[2], System.Globalization.NumberStyles.HexNumber, null, out var gw) || gw == 0) continue;
            if (!int.TryParse(f[3], System.Globalization.NumberStyles.HexNumber, null, out var flags) || (flags & 0x3) != 0x3) continue; // RTF_UP|RTF_GATEWAY
            var ip = new IPAddress(BitConverter.GetBytes(gw)); // the kernel prints the address's in-memory word, so its bytes are in network order
            if (!result.TryGetValue(f[0], out var l)) result[f[0]] = l = new List<IPAddress>();
            if (!l.Contains(ip)) l.Add(ip);
        }
        return result;
    }

    private static List<IPAddress> DnsServers(IPInterfaceProperties props)
    {
        try
        {
            var fromRuntime = props.DnsAddresses.ToList();
            if (fromRuntime.Count > 0) return fromRuntime;
        }
        catch { }
        var list = new List<IPAddress>();
        foreach (var line in ReadLines("/etc/resolv.conf"))
        {
            var f = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length >= 2 && f[0] == "nameserver" && IPAddress.TryParse(f[1], out var ip)) list.Add(ip);
        }
        return list;
    }

    /// <summary>DHCP server from the runtime (dhclient leases), else systemd-networkd or NetworkManager lease files.</summary>
    private static IPAddress? DhcpServer(NetworkInterface ni, IPInterfaceProperties props)
    {
        try
        {
#pragma warning disable CA1416 // this library reads Linux only
            var known = props.DhcpServerAddresses.FirstOrDefault(a => !a.Equals(IPAddress.Any) && !a.Equals(IPAddress.None));
#pragma warning restore CA1416
            if (known is not null) return known;
        }
        catch { }
        var leases = new List<string>();
        var index = Read("/sys/class/net/" + ni.Name + "/ifindex");
        if (index.Length > 0) leases.Add("/run/systemd/netif/leases/" + index);
        leases.AddRange(Entries("/var/lib/NetworkManager", "*-" + ni.Name + ".lease"));
        foreach (var file in leases)
            foreach (var line in ReadLines(file))
                if (line.StartsWith("SERVER_ADDRESS=", StringComparison.Ordinal) &&
                    IPAddress.TryParse(line["SERVER_ADDRESS=".Length..].Trim(), out var ip))
                    return ip;
        return null;
    }
}

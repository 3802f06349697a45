/*
 * Checks the IP Helper wrappers against what .NET and the Linux system files report for the same
 * machine. This covers host and resolver settings, the adapter list on both query paths, MAC
 * lookup, DHCP release and renew, and the DNS fallback of an adapter record. The expected values
 * come from NetworkInterface, /etc/resolv.conf and /proc, so no fixtures are needed.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Private;
using Xunit;

public class IpHelperTests
{
	static string[] ResolverIPv4Servers()
	{
		return File.ReadAllLines("/etc/resolv.conf")
			.Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
			.Where(w => w.Length > 1 && w[0] == "nameserver" && IPAddress.TryParse(w[1], out IPAddress a) && a.AddressFamily == AddressFamily.InterNetwork)
			.Select(w => w[1]).ToArray();
	}

	static string Mac(NetworkInterface n)
	{
		// Upper-case hex pairs joined by dashes: bytes 0, 26, 43 give 00-1A-2B, and an interface
		// with no hardware address gives an empty string.
		return string.Join("-", n.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
	}

	static string Join(System.Collections.Generic.IEnumerable<IPAddress> addresses, AddressFamily family)
	{
		return string.Join(" ", addresses.Where(a => a.AddressFamily == family));
	}

	[Fact]
	public void NetworkParamsReportThisMachine()
	{
		NetworkParameters np = CIPHlpAPI.GetNetworkParams();
		string[] servers = ResolverIPv4Servers();

		Assert.Equal(Dns.GetHostName().Split('.')[0], np.hostName);
		Assert.Equal(servers.Length > 0 ? servers[0] : "", np.dnsServer);
		// The other-servers string holds every resolver, the first one included, while dnsServer
		// holds only the first, or an empty string when there is none.
		Assert.Equal(string.Join(" ", servers), np.otherDNSServers);
		Assert.Equal(File.ReadAllText("/proc/sys/net/ipv4/ip_forward").Trim() == "1", np.routingEnabled);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void AdapterListMatchesTheMachineOnBothPaths(bool useOldApi)
	{
		ArrayList list = new ArrayList();
		CIPHlpAPI.GetAdapterInfo(list, useOldApi);
		AdapterInfo[] adapters = list.Cast<AdapterInfo>().ToArray();
		NetworkInterface[] machine = NetworkInterface.GetAllNetworkInterfaces();

		// Sorting both name lists makes the check order-free but still demands exactly one record
		// per interface; Single below also fails on a duplicate name.
		Assert.Equal(machine.Select(n => n.Name).OrderBy(n => n), adapters.Select(a => a.AdapterName).OrderBy(n => n));
		foreach (NetworkInterface n in machine) {
			AdapterInfo a = adapters.Single(x => x.AdapterName == n.Name);
			IPInterfaceProperties p = n.GetIPProperties();
			UnicastIPAddressInformation v4 = p.UnicastAddresses.FirstOrDefault(u => u.Address.AddressFamily == AddressFamily.InterNetwork);

			Assert.Equal(Mac(n), a.PhysicalAddress);
			Assert.Equal(v4 == null ? "" : v4.Address.ToString(), a.IpAddress);
			Assert.Equal(v4 == null ? "" : v4.IPv4Mask.ToString(), a.SubnetMask);
			Assert.Equal(Join(p.GatewayAddresses.Select(g => g.Address), AddressFamily.InterNetwork), a.Gateways);
			if (!useOldApi) {
				// On the newer path, the IPv4, IPv6 and space-separated other addresses together
				// must equal all unicast addresses. Empty parts are dropped, so an interface
				// lacking one family still matches.
				string[] all = new[] { a.IpAddress, a.IpV6Address }.Concat(a.OtherIPAddresses.Split(' ')).Where(x => x.Length > 0).ToArray();
				Assert.Equal(p.UnicastAddresses.Select(u => u.Address.ToString()).OrderBy(x => x), all.OrderBy(x => x));
				Assert.Equal(string.Join(" ", p.DnsAddresses), a.DnsServers);
			} else {
				// The older path reports the machine-wide resolver list for every adapter.
				Assert.Equal(string.Join(" ", ResolverIPv4Servers()), a.DnsServers);
			}
		}

		AdapterInfo lo = adapters.Single(a => a.IpAddress == "127.0.0.1");
		Assert.Equal("255.0.0.0", lo.SubnetMask);
		Assert.Equal(NetworkInterface.LoopbackInterfaceIndex, lo.Index);
	}

	[Fact]
	public void MacAddressOfAnOwnAddressIsItsInterfaces()
	{
		NetworkInterface n = NetworkInterface.GetAllNetworkInterfaces().First(i => i.GetPhysicalAddress().GetAddressBytes().Length == 6
			&& i.GetIPProperties().UnicastAddresses.Any(u => u.Address.AddressFamily == AddressFamily.InterNetwork));
		string ip = n.GetIPProperties().UnicastAddresses.First(u => u.Address.AddressFamily == AddressFamily.InterNetwork).Address.ToString();

		Assert.Equal(Mac(n), CIPHlpAPI.GetMacAddress(ip));
	}

	[Fact]
	public void AddressWithNoNeighbourEntryRaises()
	{
		Assert.Throws<CSystemException>(() => CIPHlpAPI.GetMacAddress("127.0.0.2"));
	}

	[Fact]
	public void DhcpReleaseAndRenewOfEveryLiveIndex()
	{
		// Interfaces without IPv4 properties map to -1 and are dropped, along with any other
		// non-positive index.
		int[] indexes = NetworkInterface.GetAllNetworkInterfaces().Select(n => n.GetIPProperties().GetIPv4Properties()?.Index ?? -1).Where(i => i > 0).ToArray();

		// The list of every interface needs more than the one entry the first query offers.
		using (IP_INTERFACE_INFO info = new IP_INTERFACE_INFO()) {
			int[] listed = Enumerable.Range(0, info.NumAdapters).Select(i => info.Adapter[i].Index).ToArray();
			// Every live index must appear in the listed adapters, which may hold more.
			Assert.Subset(listed.ToHashSet(), indexes.ToHashSet());
		}
		foreach (int index in indexes) {
			CIPHlpAPI.DHCPReleaseRenew(index, true);
			CIPHlpAPI.DHCPReleaseRenew(index, false);
		}
	}

	[Fact]
	public void UnknownIndexMakesDhcpReleaseRenewDoNothing()
	{
		// The stand-in refuses an index no interface has, so a call would raise.
		CIPHlpAPI.DHCPReleaseRenew(-1, true);
		CIPHlpAPI.DHCPReleaseRenew(-1, false);
	}

	[Fact]
	public void FailedPerAdapterQueryFallsBackToTheMachineWideDnsList()
	{
		IntPtr record = Marshal.AllocHGlobal(IP_ADAPTER_INFO.structSize);
		try {
			Marshal.Copy(new byte[IP_ADAPTER_INFO.structSize], 0, record, IP_ADAPTER_INFO.structSize);
			// The zeroed block gets index -1, so the per-adapter DNS query fails and the record
			// takes the machine-wide list. Passing false leaves the block owned by the test, so
			// the finally frees it.
			Marshal.WriteInt32(record, IP_ADAPTER_INFO.posIndex, -1);

			AdapterInfo a = new AdapterInfo(new IP_ADAPTER_INFO(false, record));
			NetworkParameters np = CIPHlpAPI.GetNetworkParams();
			Assert.Equal(np.dnsServer + " " + np.otherDNSServers, a.DnsServers);
		} finally {
			Marshal.FreeHGlobal(record);
		}
	}
}

/*
 * Calls the IP Helper functions to collect host-wide network settings and per-adapter details, and
 * flattens them into plain objects of strings, numbers and flags. GetAdapterInfo picks between the
 * GetAdaptersAddresses and GetAdaptersInfo queries, walks the linked records the struct classes
 * expose, and turns each one into an AdapterInfo that copies the values it needs while it is
 * built. Address lists become space-separated strings, either through BuildIPAddressList over
 * IP_ADDR_STRING chains or inline over the other address entries. Further entry points release or
 * renew a DHCP lease on one adapter and look up a remote host's hardware address by ARP.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace nsoftware.Sys.Internal.Private {
	/*****************************************************************************/
	
	/**
	 * CIPHlpAPI
	 * 
	 * <p>PInvoke declarations for necessary native Win32 functions.</p>
	 */
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class CIPHlpAPI {
		[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
		internal static extern int GetNetworkParams(IntPtr info, ref int size);
	
		[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
		internal static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref int pOutBufLen);

		[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
		internal static extern uint GetAdaptersAddresses(uint family, uint flags, IntPtr reserved, IntPtr pAdaptersAddresses, ref uint pOutBufLen);

		[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
		internal static extern uint ConvertLengthToIpv4Mask(uint maskLength, ref int mask);
		
		/// <summary>
		/// GetAdapterIndex is the one declaration here with a string parameter, so it is the only
		/// one CharSet.Auto affects; on Windows NT-family systems that means wide characters.
		/// </summary>
		[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
		internal static extern int GetAdapterIndex(string AdapterName, ref long IfIndex);
		
		[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
		internal static extern int IpReleaseAddress(IntPtr AdapterInfo);
		
		[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
		internal static extern int GetPerAdapterInfo(int IfIndex, IntPtr pPerAdapterInfo, ref int pOutBufLen);
		
		[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
		internal static extern int IpRenewAddress(IntPtr AdapterInfo);
		
		/// <summary>
		/// pMacAddr is an 8-byte buffer for the hardware address, and PhyAddrLen is both its size
		/// going in and the byte count coming back, which is how GetMacAddress uses them.
		/// </summary>
		[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
		internal static extern int SendARP(int DestIP, int SrcIP, ref long pMacAddr, ref int PhyAddrLen);

		[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
		internal static extern int GetInterfaceInfo(IntPtr pIfTable, ref int dwOutBufLen);
	
		[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
		internal static extern int GetNumberOfInterfaces(ref int pdwNumIf);
		
		/// <summary>
		/// Looks up the adapter whose index equals deviceIndex in a fresh interface table and
		/// releases or renews its lease; only the first match is acted on, and an index with no
		/// match returns without error. A nonzero result from the call becomes a CSystemException.
		/// </summary>
		public static void DHCPReleaseRenew(int deviceIndex, bool release) {
			IP_INTERFACE_INFO InterfaceInfo = new IP_INTERFACE_INFO();
			int rc;
			
			for (int i = 0; i < InterfaceInfo.NumAdapters; i++) {
				// Each Adapter[i] builds a new indexer and map over the same table entry, so the
				// lookup below reaches the same memory as this one.
				if (InterfaceInfo.Adapter[i].Index == deviceIndex) {
					if (release) {
						rc = IpReleaseAddress((IntPtr)InterfaceInfo.Adapter[i]);
					}
					else {
						rc = IpRenewAddress((IntPtr)InterfaceInfo.Adapter[i]);
					}

					if (rc != 0) {
						throw new CSystemException(rc);
					}
					
					return;
				}
			}
		}
		
		/// <summary>
		/// Resolves the target and the local host, asks SendARP for the target's hardware address
		/// and formats its bytes as two-digit uppercase hex joined by hyphens.
		/// </summary>
		public static string GetMacAddress(string ipAddress) {
			IPHostEntry hostEntry = Dns.Resolve(ipAddress);

			if (hostEntry.AddressList.Length == 0) {
				throw new Exception("Cannot resolve remote host.");
			}

			// Only the first resolved address is used; its Address value is narrowed to int for
			// SendARP.
			int remoteIP = (int)hostEntry.AddressList[0].Address;

			int localIP = 0;
			hostEntry = Dns.Resolve(Dns.GetHostName());

			if (hostEntry.AddressList.Length == 0) {
				throw new Exception("Cannot resolve local host.");
			}

			// The loop keeps overwriting, so the last IPv4 address of the local host becomes the
			// source; without one it stays 0.
			for (int n = 0; n < hostEntry.AddressList.Length; n++) {
				if (hostEntry.AddressList[n].AddressFamily == AddressFamily.InterNetwork) {
					localIP = (int)hostEntry.AddressList[n].Address;
				}
			}

			long pMacAddr = 0;
			// 6 goes in as the expected length; the value SendARP leaves here sets how many bytes
			// are formatted.
			int PhyAddrLen = 6;
			int rc = SendARP(remoteIP, localIP, ref pMacAddr, ref PhyAddrLen);

			if (rc != 0) {
				throw new CSystemException(rc);
			}

			byte[] addr = new byte[PhyAddrLen];

			for (int n = 0; n < PhyAddrLen; n++) {
				// Bytes come from the low end of pMacAddr first: byte 0 is bits 0 to 7, byte 1
				// bits 8 to 15, and so on.
				addr[n] = (byte)((pMacAddr >> (8 * n)) & 0xff);
			}

			StringBuilder macAddress = new StringBuilder();

			for (int n = 0; n < PhyAddrLen; n++) {
				// {2:X} has no width, so a 0 is prefixed below 16: 10 gives 0A and 171 gives AB,
				// so two bytes come out as 0A-AB.
				macAddress.Append(String.Format("{0}{1}{2:X}", (n > 0 ? "-": ""), (addr[n] < 16 ? "0" : ""), addr[n]));
			}

			return macAddress.ToString();
		}
	
		public static NetworkParameters GetNetworkParams() {
			// Building the FIXED_INFO runs the query; its fields are then copied into a
			// NetworkParameters.
			FIXED_INFO info = new FIXED_INFO();
			NetworkParameters np = new NetworkParameters();
			np.hostName = info.HostName;
			np.domainName = info.DomainName;
			IP_ADDR_STRING currentDnsServer = info.CurrentDnsServer;

			// The current server is reached through a pointer and may be absent, in which case
			// dnsServer stays empty.
			if (currentDnsServer != null) {
				np.dnsServer = currentDnsServer.IpAddress.Str;
			}

			// The one-argument overload includes the first, embedded entry.
			np.otherDNSServers = BuildIPAddressList(info.DnsServerList);
			np.nodeType = info.NodeType;
			np.scopeId = info.ScopeId;
			np.routingEnabled = info.EnableRouting;
			np.proxyEnabled = info.EnableProxy;
			np.dnsEnabled = info.EnableDns;
			return np;
		}

		public static void GetAdapterInfo(IList adapters, bool useOldApi) {
			// GetAdaptersAddresses is used when the OS major version exceeds 4 and useOldApi is
			// false; otherwise GetAdaptersInfo.
			if (Environment.OSVersion.Version.Major > 4 && !useOldApi) {
				IP_ADAPTER_ADDRESSES ai = new IP_ADAPTER_ADDRESSES();
				// Clear comes after the query, so a query that throws leaves the caller's list as
				// it was.
				adapters.Clear();
				while (ai != null) {
					// Each AdapterInfo copies its values at once, so the list holds no references
					// into the native block.
					adapters.Add(new AdapterInfo(ai));
					ai = ai.Next;
				}
			} else {
				IP_ADAPTER_INFO ai = new IP_ADAPTER_INFO();
				adapters.Clear();
				while (ai != null) {
					adapters.Add(new AdapterInfo(ai));
					ai = ai.Next;
				}
			}
		}
		
		public static string BuildIPAddressList(IP_ADDR_STRING addrStr) {
			return BuildIPAddressList(addrStr, true);
		}

		/// <summary>
		/// Joins the address texts of a chain with single spaces, leaving out the first entry when
		/// getFirst is false. A null chain or one with a zero pointer gives an empty string. For a
		/// chain A, B, C it returns A B C, or B C when getFirst is false.
		/// </summary>
		public static string BuildIPAddressList(IP_ADDR_STRING addrStr, bool getFirst) {
			if (addrStr == null || addrStr.ptr == IntPtr.Zero) {
				return "";
			}
			
			StringBuilder sb = new StringBuilder();
			
			if (getFirst && addrStr.IpAddress != null) {
				sb.Append(addrStr.IpAddress.Str);
			}

			// The pointer comparison stops an entry whose Next points back at itself from looping
			// forever.
			while (addrStr.Next != null && addrStr.Next.ptr != addrStr.ptr) {
				addrStr = addrStr.Next;

				if (addrStr.IpAddress != null) {
					// A space goes before an entry only when text is already there, so a skipped
					// first entry leaves no leading space.
					if (sb.Length	> 0) {
						sb.Append(" ");
					}
					sb.Append(addrStr.IpAddress.Str);
				}
			}

			return sb.ToString();
		}
	}
	
	/// <summary>
	/// Filled by CIPHlpAPI.GetNetworkParams; the strings start empty, so an absent value reads as
	/// an empty string rather than null.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class NetworkParameters {
		public string hostName = "";
		public string domainName = "";
		public string dnsServer = "";
		public string otherDNSServers = "";
		public int nodeType = 0;
		public string scopeId = "";
		public bool routingEnabled = false;
		public bool proxyEnabled = false;
		public bool dnsEnabled = false;
	}
	
	/// <summary>
	/// One adapter, copied from either query result; fields start empty or zero, so anything a
	/// record does not supply keeps its default. ComboIndex and LeaseObtained are set only from an
	/// IP_ADAPTER_INFO, IpV6Address and ZoneId only from an IP_ADAPTER_ADDRESSES.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class AdapterInfo {
		public int ComboIndex = 0;
		public string AdapterName = "";
		public string Description = "";
		public string PhysicalAddress = "";
		public int Index = 0;
		public int AdapterType = 0;
		public bool DhcpEnabled = false;
		public string IpAddress = "";
	  	public string IpV6Address = "";
		public string SubnetMask = "";
		public string OtherIPAddresses = "";
		public string Gateways = "";
		public string DhcpServers = "";
		public string DnsServers = "";
		public bool UsesWINS = false;
		public string PrimaryWINSServer = "";
		public string SecondaryWINSServer = "";
		/// <summary>
		/// The Unix epoch start, used as the lease time when no lease is known.
		/// </summary>
		public string LeaseObtained = DateTime.UnixEpoch.ToString();
		public string LeaseExpires = DateTime.UnixEpoch.ToString();
		public int ZoneId = 0;


		/// <summary>
		/// The runtime type of the argument picks the parser; any other object leaves every field
		/// at its default.
		/// </summary>
		public AdapterInfo(object adapterInfo) {
			if (adapterInfo is IP_ADAPTER_INFO) {
				ParseAdapterInfo((IP_ADAPTER_INFO)adapterInfo);
			}

			if (adapterInfo is IP_ADAPTER_ADDRESSES) {
				ParseAdapterAddresses((IP_ADAPTER_ADDRESSES)adapterInfo);
			}
		}

		/// <summary>
		/// Copies one IP_ADAPTER_ADDRESSES record, sorting its unicast addresses: the first IPv4
		/// and the first IPv6 address fill their own fields, and every other one is appended to
		/// OtherIPAddresses.
		/// </summary>
		private void ParseAdapterAddresses(IP_ADAPTER_ADDRESSES adapterInfo) {
			AdapterName = adapterInfo.AdapterName;

			AdapterType = adapterInfo.IfType;
			Description = adapterInfo.Description;
			byte[] physicalAddress = adapterInfo.PhysicalAddress;

			StringBuilder sb = new StringBuilder();
			// Only PhysicalAddressLength bytes are formatted, in the same two-digit hyphenated
			// form as GetMacAddress; a length of 0 gives an empty string.
			for (int i=0; i < adapterInfo.PhysicalAddressLength; i++)
				sb.Append(String.Format("{0}{1}{2:X}", (i > 0 ? "-": ""), (physicalAddress[i] < 16 ? "0" : ""), physicalAddress[i]));			
			PhysicalAddress = sb.ToString();

			Index = adapterInfo.IfIndex;
			
			PIP_ADAPTER_UNICAST_ADDRESS unicastInfo = adapterInfo.FirstUnicastAddress;
			while (unicastInfo != null)
			{
				// Use only the first ipv4 address
				if (IpAddress.Length == 0 && unicastInfo.Address.AddressFamily == AddressFamily.InterNetwork)
				{
					IpAddress = unicastInfo.Address.ToString();
					// LeaseExpires is local time now plus the address lifetime; the first IPv6
					// address sets it as well, so whichever of the two comes later in the list
					// decides the final value.
					LeaseExpires = DateTime.Now.AddSeconds(unicastInfo.LeaseLifetime).ToString();

					// The mask comes from the length of the first IPv4 prefix that holds the
					// address.
					IP_ADAPTER_PREFIX pref = adapterInfo.FirstPrefix;
					while (pref != null && SubnetMask.Length == 0)
					{
						if (pref.Address != null && pref.Address.AddressFamily == AddressFamily.InterNetwork)
						{
							// Any exception leaves SubnetMask empty, so the loop moves on to the
							// next prefix.
							try
							{
								int subnetMask = 0;
								CIPHlpAPI.ConvertLengthToIpv4Mask((uint)pref.PrefixLength, ref subnetMask);
								if (((int)unicastInfo.Address.Address & subnetMask) == ((int)pref.Address.Address & subnetMask))
									SubnetMask = (new IPAddress((uint)subnetMask)).ToString();
							} 
							catch (Exception) {}
						}
						pref = pref.Next;
					}
				}
				// Use only the first ipv6 address
				else if (IpV6Address.Length == 0 && unicastInfo.Address.AddressFamily == AddressFamily.InterNetworkV6)
				{
					IpV6Address = unicastInfo.Address.ToString();
					LeaseExpires = DateTime.Now.AddSeconds(unicastInfo.LeaseLifetime).ToString();
				}
				else
				{
					// Second and later addresses of either family land here, separated by spaces.
					if (OtherIPAddresses.Length > 0)
						OtherIPAddresses += " ";
					OtherIPAddresses += unicastInfo.Address.ToString();
				}

				unicastInfo = unicastInfo.Next;
			}

			// Only the DhcpEnabled bit 0x04 of Flags is tested; other bits are ignored.
			DhcpEnabled = ((adapterInfo.Flags & (int)AdapterFlags.DhcpEnabled) == (int)AdapterFlags.DhcpEnabled);
			// Only the IPv4 DHCP server is recorded, and only when one is present.
			if (adapterInfo.Dhcpv4Server != null)
				DhcpServers = adapterInfo.Dhcpv4Server.ToString();

			PIP_ADAPTER_DNS_SERVER_ADDRESS addressEntry = adapterInfo.FirstDnsServerAddress;
			while (addressEntry != null)
			{
				if (DnsServers.Length > 0)
					DnsServers += " ";
				DnsServers += addressEntry.Address.ToString();
				addressEntry = addressEntry.Next;
			}

			// UsesWINS means a first WINS entry exists; its Next, if any, becomes the secondary,
			// and further entries are ignored.
			UsesWINS = adapterInfo.FirstWinsServerAddress != null;
			if (UsesWINS)
			{
				PrimaryWINSServer = adapterInfo.FirstWinsServerAddress.Address.ToString();
				if (adapterInfo.FirstWinsServerAddress.Next != null)
					SecondaryWINSServer = adapterInfo.FirstWinsServerAddress.Next.Address.ToString();
			}

			addressEntry = adapterInfo.FirstGatewayAddress;
			while (addressEntry != null)
			{
				if (Gateways.Length > 0)
					Gateways += " ";
				Gateways += addressEntry.Address.ToString();
				addressEntry = addressEntry.Next;
			}
			// Takes the second of the 16 zone indices; the rest are read and dropped.
			ZoneId = adapterInfo.ZoneIndices[1];
		}

		/// <summary>
		/// Copies one IP_ADAPTER_INFO record; the first entry of the embedded address list gives
		/// IpAddress and SubnetMask, and the remaining entries go to OtherIPAddresses.
		/// </summary>
		private void ParseAdapterInfo(IP_ADAPTER_INFO adapterInfo) {
			AdapterName = adapterInfo.AdapterName;
			ComboIndex = adapterInfo.ComboIndex;
			AdapterType = adapterInfo.AdapterType;
			Description = adapterInfo.Description;
			byte[] physicalAddress = adapterInfo.Address;

			StringBuilder sb = new StringBuilder();
			// Only AddressLength bytes of the 8-byte buffer are formatted.
			for (int i=0; i < adapterInfo.AddressLength; i++)
				sb.Append(String.Format("{0}{1}{2:X}", (i > 0 ? "-": ""), (physicalAddress[i] < 16 ? "0" : ""), physicalAddress[i]));			
			PhysicalAddress = sb.ToString();

			Index = adapterInfo.Index;
			DhcpEnabled = adapterInfo.DhcpEnabled;

			IP_ADDR_STRING ipAddrString = adapterInfo.IpAddressList;
			if (ipAddrString != null) {
				if (ipAddrString.IpAddress != null) {
					IpAddress = ipAddrString.IpAddress.Str;
				}

				if (ipAddrString.IpMask != null) {
					SubnetMask = ipAddrString.IpMask.Str;
				}

				// false skips the first entry, already taken as IpAddress.
				OtherIPAddresses = CIPHlpAPI.BuildIPAddressList(ipAddrString, false);
			}

			// Both of these lists include their first entry.
			Gateways = CIPHlpAPI.BuildIPAddressList(adapterInfo.GatewayList);
			DhcpServers = CIPHlpAPI.BuildIPAddressList(adapterInfo.DhcpServer);

			// DNS servers come from a per-adapter query; if it throws, the host-wide current
			// server and list are used instead, joined by a space.
			try {
				IP_PER_ADAPTER_INFO perAdapterInfo = new IP_PER_ADAPTER_INFO(Index);
				DnsServers = CIPHlpAPI.BuildIPAddressList(perAdapterInfo.DnsServerList);
			} catch (Exception) {
				NetworkParameters np = CIPHlpAPI.GetNetworkParams();
				DnsServers = np.dnsServer + " " + np.otherDNSServers;
			}

			UsesWINS = adapterInfo.HaveWins;
															
			if (adapterInfo.HaveWins) {
				if (adapterInfo.PrimaryWinsServer != null) {
					// Each WINS entry contributes only its address text.
					PrimaryWINSServer = adapterInfo.PrimaryWinsServer.IpAddress.Str;
				}

				if (adapterInfo.SecondaryWinsServer != null) {
					SecondaryWINSServer = adapterInfo.SecondaryWinsServer.IpAddress.Str;
				}
			}

			// The record's UTC times are turned into strings in the current culture's format.
			LeaseObtained = adapterInfo.LeaseObtained.ToString();
			LeaseExpires = adapterInfo.LeaseExpires.ToString();
		}
	}
	
	/// <summary>
	/// The finalizer calls the virtual Dispose, so an override runs both on explicit disposal and
	/// on finalization; the base Dispose does nothing.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class CInteropBase : IDisposable {
		protected static bool IsWin9x = !(Environment.OSVersion.Platform == PlatformID.Win32NT);

		~CInteropBase() {
			Dispose();
		}

		public virtual void Dispose() {
		}
	}
}

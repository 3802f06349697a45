/*
 * Maps the records that the Windows IP Helper calls write into unmanaged memory onto C# classes,
 * each a view over a block that reads fields by byte offset. Each record class works out its field
 * offsets once as static fields, chaining each from the one before, with pointer fields sized by
 * PTR_SIZE so one layout serves 4- and 8-byte pointers. FIXED_INFO and IP_INTERFACE_INFO run their
 * query inline: a first call sized to the record, then, on the code they check, a block grown to
 * the length the call wrote back and one more call. IP_ADAPTER_INFO, IP_PER_ADAPTER_INFO and
 * IP_ADAPTER_ADDRESSES hand their query and code to Fill instead. Linked records are reached
 * through Next properties, and nested lists through pointer fields or through entries embedded in
 * place.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Private {
	/*****************************************************************************/

	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class PIP_ADAPTER_DNS_SERVER_ADDRESS: IPHlpApiStructBase {

		/// <summary>
		/// Native layout: two 4-byte fields, then the Next pointer, then the SOCKET_ADDRESS; with
		/// 8-byte pointers Next sits at 8 and Address at 16.
		/// </summary>
		public static int posLength = 0;
		public static int posFlags = posLength + 4;
		public static int posNext = posFlags + 4;
		public static int posAddress = posNext + PTR_SIZE;

		public static int structSize = posAddress + (PTR_SIZE + 4);

		protected override int Size {
			get {return structSize;}
		}

		/// <summary>
		/// dispose tells the base whether this wrapper owns ptr; the Next properties in this code
		/// that build wrappers through View pass false.
		/// </summary>
		public PIP_ADAPTER_DNS_SERVER_ADDRESS(bool dispose, IntPtr ptr) : base(dispose, ptr) {
		}
			
		public long Alignment {
			// Reads the first eight bytes as one value; they overlay Length and Flags, so it
			// changes whenever either of them does.
			get {return ReadLong(posLength, 8);}
		}
		
		public int Length {
			get {return ReadInt32(posLength);}
		}

		public PIP_ADAPTER_DNS_SERVER_ADDRESS Next {
			// Follows the pointer stored at posNext; ParseAdapterAddresses walks this chain and
			// stops when it yields null.
			get {return ReadAdapterDnsServerAddress(ReadIntPtr(posNext));}
		}

		public IPAddress Address {
			// Decodes the SOCKET_ADDRESS held in place at posAddress; ParseAdapterAddresses gets
			// both IPv4 and IPv6 results from the same reader.
			get {return ReadSocketAddress(posAddress);}
		}
	}
	
	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class IP_ADAPTER_PREFIX: IPHlpApiStructBase {
		
		/// <summary>
		/// Same head as a DNS server entry: Length and Flags, the Next pointer, then the
		/// SOCKET_ADDRESS, which starts at 16 with 8-byte pointers and at 8 with 4-byte ones.
		/// </summary>
		public static int posLength = 0;
		public static int posFlags = posLength + 4;
		public static int posNext = posFlags + 4;
		public static int posAddress = posNext + PTR_SIZE;
		/// <summary>
		/// The prefix length sits after the SOCKET_ADDRESS field, a pointer and a 4-byte length
		/// padded to pointer alignment, so it moves with PTR_SIZE as well.
		/// </summary>
		public static int posPrefixLength = posAddress + SOCKET_ADDRESS_SIZE;

		public static int structSize = posPrefixLength + 4;

		protected override int Size {
			get {return structSize;}
		}

		public IP_ADAPTER_PREFIX(bool dispose, IntPtr ptr) : base(dispose, ptr) {
		}

		public long Alignment {
			get {return ReadLong(posLength, 8);}
		}
		
		public int Length {
			get {return ReadInt32(posLength);}
		}

		public IP_ADAPTER_PREFIX Next {
			// Prefixes form their own chain; ParseAdapterAddresses walks it until it yields null
			// or a subnet mask has been found.
			get {return ReadAdapterPrefix(ReadIntPtr(posNext));}
		}

		public IPAddress Address {
			get {return ReadSocketAddress(posAddress);}
		}

		public int PrefixLength {
			// The count of leading one bits in the prefix; ParseAdapterAddresses hands it to
			// ConvertLengthToIpv4Mask to build a dotted mask.
			get {return ReadInt32(posPrefixLength);}
		}
	}
	
	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class IP_ADAPTER_DNS_SUFFIX: IPHlpApiStructBase {

		/// <summary>
		/// Serves both as the width of the inline suffix buffer in the layout and as the limit
		/// Suffix reads to.
		/// </summary>
		private const int MAX_DNS_SUFFIX_STRING_LENGTH = 256;

		public static int posNext = 0;
		/// <summary>
		/// The Next pointer comes first, so the suffix text starts at 4 or 8 and the record spans
		/// 260 or 264 bytes.
		/// </summary>
		public static int posSuffix = posNext + PTR_SIZE;

		public static int structSize = posSuffix + MAX_DNS_SUFFIX_STRING_LENGTH;


		protected override int Size {
			get {return structSize;}
		}

		public IP_ADAPTER_DNS_SUFFIX(bool dispose, IntPtr ptr) : base(dispose, ptr) {
		}

		public IP_ADAPTER_DNS_SUFFIX Next {
			get {return ReadAdapterDnsSuffix(ReadIntPtr(posNext));}
		}

		public string Suffix {
			// ReadCString is given the whole buffer width as its limit.
			get {return ReadCString(posSuffix, MAX_DNS_SUFFIX_STRING_LENGTH);}
		}
	}
	
	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class FIXED_INFO: IPHlpApiStructBase {
		
		// Bytes
		public static int posHostName = 0;
		/// <summary>
		/// Host and domain names are inline buffers of 128 + 4 bytes, so DomainName starts at 132
		/// and CurrentDnsServer at 264 whatever the pointer size.
		/// </summary>
		public static int posDomainName = posHostName + (128 + 4);
		public static int posCurrentDnsServer = posDomainName + (128 + 4);	// 4 or 8
		/// <summary>
		/// The DNS server list begins with an IP_ADDR_STRING embedded in the record, whose size
		/// also follows PTR_SIZE; with 8-byte pointers it spans 272 to 320, so NodeType lands at
		/// 320.
		/// </summary>
		public static int posDnsServerList = posCurrentDnsServer + PTR_SIZE;	// IP_ADDR_STRING.structSize
		public static int posNodeType = posDnsServerList + IP_ADDR_STRING.structSize;	// 4
		public static int posScopeId = posNodeType + 4;					// 256 + 4
		public static int posEnableRouting = posScopeId + (256 + 4);		// 4
		public static int posEnableProxy = posEnableRouting + 4;			// 4
		public static int posEnableDns = posEnableProxy + 4;				// 4
		
		/// <summary>
		/// 596 bytes with 8-byte pointers and 584 with 4-byte ones; it is the first length offered
		/// to GetNetworkParams.
		/// </summary>
		public static int structSize = posEnableDns + 4;

		protected override int Size {
			get {return structSize;}
		}

		public FIXED_INFO() : base() {
			// len starts at the record size and is passed by reference, so the call can write a
			// larger need back into it.
			int len = structSize;

			int rc = CIPHlpAPI.GetNetworkParams(this.ptr, ref len);

			// On 111 the block is grown to the length the first call wrote back and the query is
			// made once more; any other nonzero result, including a failed second call, becomes a
			// CSystemException.
			if (rc == 111) {
				ReAlloc(len);
				rc = CIPHlpAPI.GetNetworkParams(this.ptr, ref len);
			}
			
			if (rc != 0) {
				throw new CSystemException(rc);
			}
		}

		public string HostName {
			// Each inline string is read no further than the start of the next field, here 132
			// bytes.
			get {return ReadCString(posHostName, posDomainName - posHostName);}
		}

		public string DomainName {
			get {return ReadCString(posDomainName, posCurrentDnsServer - posDomainName);}
		}

		public IP_ADDR_STRING CurrentDnsServer {
			// This field is a pointer, so it is read and followed; DnsServerList below instead has
			// its first entry inside this block and is passed by offset.
			get {return ReadAddrString(ReadIntPtr(posCurrentDnsServer));}
		}

		public IP_ADDR_STRING DnsServerList {
			get {return ReadAddrString(posDnsServerList);}
		}

		public int NodeType {
			get {return ReadInt32(posNodeType);}
		}

		public string ScopeId {
			get {return ReadCString(posScopeId, posEnableRouting - posScopeId);}
		}

		public bool EnableRouting {
			// These flags are 4-byte integers; any nonzero value reads as true.
			get {return ReadInt32(posEnableRouting) != 0;}
		}
	
		public bool EnableProxy {
			get {return ReadInt32(posEnableProxy) != 0;}
		}
		
		public bool EnableDns {
			get {return ReadInt32(posEnableDns) != 0;}
		}
	}
	
	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class IP_ADAPTER_INDEX_MAP : IPHlpApiStructBase {

		/// <summary>
		/// A 4-byte index followed by a name buffer of 256 characters of CHAR_WIDTH bytes each;
		/// with a CHAR_WIDTH of 2 an entry takes 516 bytes.
		/// </summary>
		public static int posIndex = 0;
		public static int posName = posIndex + 4;
		public static int structSize = posName + 256 * CHAR_WIDTH;

		protected override int Size {
			get {return structSize;}
		}

		public IP_ADAPTER_INDEX_MAP(bool dispose, IntPtr ptr) : base(dispose, ptr) {
		}

		public int Index {
			get {return ReadInt32(posIndex);}
		}

		public string Name {
			// The limit is the whole name buffer, structSize minus the 4-byte index.
			get {return ReadCString(posName, structSize - posName);}
		}
	}
	
	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class IP_INTERFACE_INFO : IPHlpApiStructBase {

		/// <summary>
		/// A 4-byte count followed by that many IP_ADAPTER_INDEX_MAP entries back to back;
		/// structSize covers room for exactly one entry.
		/// </summary>
		public static int posNumAdapters = 0;
		public static int posAdapter = posNumAdapters + 4;
		public static int structSize = posAdapter + IP_ADAPTER_INDEX_MAP.structSize;

		public IP_INTERFACE_INFO(): base() {
			// Same grow-and-retry as FIXED_INFO, but the code that triggers the retry here is 122
			// rather than 111.
			int len = structSize;

			int rc = CIPHlpAPI.GetInterfaceInfo(this.ptr, ref len);

			if (rc == 122) {
				ReAlloc(len);
				rc = CIPHlpAPI.GetInterfaceInfo(this.ptr, ref len);
			}

			if (rc != 0) {
				throw new CSystemException(rc);
			}
		}

		protected override int Size {
			get {return structSize;}
		}

		public int NumAdapters {
			get {return ReadInt32(posNumAdapters);}
		}

		public AdapterIndexer Adapter {
			// A fresh indexer on every access; it holds this record and reads NumAdapters again on
			// each lookup.
			get {return new AdapterIndexer(this);}
		}

		public class AdapterIndexer {
			private IP_INTERFACE_INFO ipInterfaceInfo;

			public AdapterIndexer(IP_INTERFACE_INFO ipInterfaceInfo) {
				this.ipInterfaceInfo = ipInterfaceInfo;
			}

			public IP_ADAPTER_INDEX_MAP this[int index]	{
				get {
					if (index >= ipInterfaceInfo.NumAdapters && index > 0) throw new Exception("IP_ADAPTER_INDEX_MAP index out of range.");
					// Entry i starts 4 bytes in plus i entry sizes; with 516-byte entries, index 2
					// begins at offset 1036 from the block start.
					IntPtr indexPtr = new IntPtr(ipInterfaceInfo.ptr.ToInt64() + posAdapter + index * IP_ADAPTER_INDEX_MAP.structSize);
					// The map points into this record's block, so the IP_INTERFACE_INFO has to
					// stay alive while the map is used.
					return new IP_ADAPTER_INDEX_MAP(false, indexPtr);
				}
			}
		}
	}

	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class IP_ADDRESS_STRING: IPHlpApiStructBase {

		/// <summary>
		/// A dotted address or mask as an inline string of 16 bytes.
		/// </summary>
		public static int posString = 0;
		public static int structSize = posString + 16;

		protected override int Size {
			get {return structSize;}
		}

		public IP_ADDRESS_STRING(bool dispose, IntPtr ptr) : base(dispose, ptr) {
		}

		public string Str {
			// The limit is the whole 16-byte buffer, enough for a dotted IPv4 text of up to 15
			// characters plus its terminator.
			get {return ReadCString(posString, structSize);}
		}
	}

	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class IP_ADDR_STRING: IPHlpApiStructBase {

		/// <summary>
		/// Layout: the Next pointer, the address text, the mask text, then a 4-byte Context that no
		/// property here exposes.
		/// </summary>
		public static int posNext = 0;
		public static int posIpAddress = posNext + PTR_SIZE;
		public static int posIpMask = posIpAddress + IP_ADDRESS_STRING.structSize;
		public static int posContext = posIpMask + IP_ADDRESS_STRING.structSize;
		/// <summary>
		/// Padded to pointer alignment, so an embedded entry takes 40 bytes with 4-byte pointers
		/// and 48 with 8-byte pointers.
		/// </summary>
		public static int structSize = Align(posContext + 4, PTR_SIZE);

		protected override int Size {
			get {return structSize;}
		}

		public IP_ADDR_STRING(bool dispose, IntPtr ptr) : base(dispose, ptr) {
		}

		public IP_ADDR_STRING Next {
			// Follows the stored pointer through ReadAddrString; BuildIPAddressList ends its walk
			// when this yields null or points back at the same entry.
			get {return ReadAddrString(ReadIntPtr(posNext));}
		}

		public IP_ADDRESS_STRING IpAddress {
			// Both strings are embedded, so they are views at fixed offsets inside this entry
			// rather than pointers to follow; with 8-byte pointers the address is at 8 and the
			// mask at 24.
			get {return View(this.ptr + posIpAddress, p => new IP_ADDRESS_STRING(false, p));}
		}

		public IP_ADDRESS_STRING IpMask {
			get {return View(this.ptr + posIpMask, p => new IP_ADDRESS_STRING(false, p));}
		}
	}

	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class IP_ADAPTER_INFO: IPHlpApiStructBase {

		/// <summary>
		/// Widths of the inline buffers; the name and description buffers each carry 4 more bytes,
		/// added where the offsets are worked out.
		/// </summary>
		private const int MAX_ADAPTER_NAME_LENGTH = 256;
		private const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
		private const int MAX_ADAPTER_ADDRESS_LENGTH = 8;

		public static int posNext = 0;
		public static int posComboIndex = posNext + PTR_SIZE;
		public static int posAdapterName = posComboIndex + 4;
		public static int posDescription = posAdapterName + (MAX_ADAPTER_NAME_LENGTH + 4);
		public static int posAddressLength = posDescription + (MAX_ADAPTER_DESCRIPTION_LENGTH + 4);
		public static int posAddress = posAddressLength + 4;
		public static int posIndex = posAddress + MAX_ADAPTER_ADDRESS_LENGTH;
		public static int posType = posIndex + 4;
		public static int posDhcpEnabled = posType + 4;
		/// <summary>
		/// Rounded up before the pointer field: with 8-byte pointers DhcpEnabled ends at 428, which
		/// becomes 432; with 4-byte ones it stays at 424.
		/// </summary>
		public static int posCurrentIpAddress = Align(posDhcpEnabled + 4, PTR_SIZE);
		/// <summary>
		/// The address, gateway, DHCP and WINS lists start with an entry embedded in place.
		/// </summary>
		public static int posIpAddressList = posCurrentIpAddress + PTR_SIZE;
		public static int posGatewayList = posIpAddressList + IP_ADDR_STRING.structSize;
		public static int posDhcpServer = posGatewayList + IP_ADDR_STRING.structSize;
		public static int posHaveWins = posDhcpServer + IP_ADDR_STRING.structSize;
		/// <summary>
		/// HaveWins is 4 bytes, so on 8-byte pointers it sits at 584 and the next embedded entry
		/// moves from 588 to 592.
		/// </summary>
		public static int posPrimaryWinsServer = Align(posHaveWins + 4, PTR_SIZE);
		public static int posSecondaryWinsServer = posPrimaryWinsServer + IP_ADDR_STRING.structSize;
		/// <summary>
		/// The lease times are 64-bit time_t values: seconds since 1970.
		/// </summary>
		public static int posLeaseObtained = Align(posSecondaryWinsServer + IP_ADDR_STRING.structSize, 8);
		public static int posLeaseExpires = posLeaseObtained + 8;
		/// <summary>
		/// 704 bytes with 8-byte pointers and 648 with 4-byte ones.
		/// </summary>
		public static int structSize = posLeaseExpires + 8;

		protected override int Size {
			get {return structSize;}
		}

		/// <summary>
		/// Queries GetAdaptersInfo; this record is the head of the adapter list.
		/// </summary>
		public IP_ADAPTER_INFO() : base() {
			// The 111 handed to Fill is the result FIXED_INFO grows its block and retries on.
			Fill((IntPtr buffer, ref int len) => CIPHlpAPI.GetAdaptersInfo(buffer, ref len), 111);
		}

		public IP_ADAPTER_INFO(bool dispose, IntPtr ptr) : base(dispose, ptr) {
		}

		public IP_ADAPTER_INFO Next {
			// Records after the head lie in the same block, so each is wrapped with dispose false;
			// GetAdapterInfo walks the chain until it gets null.
			get {return View(ReadIntPtr(posNext), p => new IP_ADAPTER_INFO(false, p));}
		}

		public int ComboIndex {
			get {return ReadInt32(posComboIndex);}
		}

		public string AdapterName {
			get {return ReadCString(posAdapterName, posDescription - posAdapterName);}
		}

		public string Description {
			get {return ReadCString(posDescription, posAddressLength - posDescription);}
		}

		public int AddressLength {
			get {return ReadInt32(posAddressLength);}
		}

		public byte[] Address {
			// Reads the whole 8-byte buffer; only the first AddressLength bytes count, and
			// ParseAdapterInfo formats just those.
			get {return ReadBytes(posAddress, MAX_ADAPTER_ADDRESS_LENGTH);}
		}

		public int Index {
			get {return ReadInt32(posIndex);}
		}

		public int AdapterType {
			get {return ReadInt32(posType);}
		}

		public bool DhcpEnabled {
			get {return ReadInt32(posDhcpEnabled) != 0;}
		}

		public IP_ADDR_STRING IpAddressList {
			// The first entry is embedded, so it is read by offset; later entries are reached
			// through its Next.
			get {return ReadAddrString(posIpAddressList);}
		}

		public IP_ADDR_STRING GatewayList {
			get {return ReadAddrString(posGatewayList);}
		}

		public IP_ADDR_STRING DhcpServer {
			get {return ReadAddrString(posDhcpServer);}
		}

		public bool HaveWins {
			get {return ReadInt32(posHaveWins) != 0;}
		}

		public IP_ADDR_STRING PrimaryWinsServer {
			get {return ReadAddrString(posPrimaryWinsServer);}
		}

		public IP_ADDR_STRING SecondaryWinsServer {
			get {return ReadAddrString(posSecondaryWinsServer);}
		}

		public DateTime LeaseObtained {
			// Seconds are added to DateTime.UnixEpoch, so the result is UTC: a stored 3600 gives
			// one hour past the epoch, and 0 gives the epoch itself.
			get {return DateTime.UnixEpoch.AddSeconds(ReadLong(posLeaseObtained, 8));}
		}

		public DateTime LeaseExpires {
			get {return DateTime.UnixEpoch.AddSeconds(ReadLong(posLeaseExpires, 8));}
		}
	}

	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class IP_PER_ADAPTER_INFO: IPHlpApiStructBase {

		/// <summary>
		/// Two 4-byte flags, a pointer to the current DNS server, then the first DNS server entry
		/// embedded in place; only that list gets a property.
		/// </summary>
		public static int posAutoconfigEnabled = 0;
		public static int posAutoconfigActive = posAutoconfigEnabled + 4;
		public static int posCurrentDnsServer = posAutoconfigActive + 4;
		public static int posDnsServerList = posCurrentDnsServer + PTR_SIZE;
		public static int structSize = posDnsServerList + IP_ADDR_STRING.structSize;

		protected override int Size {
			get {return structSize;}
		}

		/// <summary>
		/// Queries GetPerAdapterInfo for the adapter with the given index.
		/// </summary>
		public IP_PER_ADAPTER_INFO(int index) : base() {
			// index is captured by the lambda, so the first call and the retry ask about the same
			// adapter; the retry code is the same 111 as for GetAdaptersInfo.
			Fill((IntPtr buffer, ref int len) => CIPHlpAPI.GetPerAdapterInfo(index, buffer, ref len), 111);
		}

		public IP_ADDR_STRING DnsServerList {
			get {return ReadAddrString(posDnsServerList);}
		}
	}

	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public enum AdapterFlags {
		/// <summary>
		/// The bit tested in IP_ADAPTER_ADDRESSES.Flags to set AdapterInfo.DhcpEnabled.
		/// </summary>
		DhcpEnabled = 0x04
	}

	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class IP_ADAPTER_ADDRESSES: IPHlpApiStructBase {

		private const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
		private const int MAX_ZONE_INDICES = 16;
		/// <summary>
		/// Both families, with prefixes, WINS servers and gateways (GAA_FLAG_INCLUDE_PREFIX,
		/// _WINS_INFO and _GATEWAYS).
		/// </summary>
		private const uint AF_UNSPEC = 0;
		private const uint GAA_FLAGS = 0x10 | 0x40 | 0x80;

		/// <summary>
		/// With 8-byte pointers Next sits at 8, AdapterName at 16, the pointer fields run in steps
		/// of 8 through FriendlyName at 72, and PhysicalAddress lands at 80; with 4-byte pointers
		/// it lands at 44.
		/// </summary>
		public static int posLength = 0;
		public static int posIfIndex = posLength + 4;
		public static int posNext = posIfIndex + 4;
		public static int posAdapterName = posNext + PTR_SIZE;
		public static int posFirstUnicastAddress = posAdapterName + PTR_SIZE;
		public static int posFirstAnycastAddress = posFirstUnicastAddress + PTR_SIZE;
		public static int posFirstMulticastAddress = posFirstAnycastAddress + PTR_SIZE;
		public static int posFirstDnsServerAddress = posFirstMulticastAddress + PTR_SIZE;
		public static int posDnsSuffix = posFirstDnsServerAddress + PTR_SIZE;
		public static int posDescription = posDnsSuffix + PTR_SIZE;
		public static int posFriendlyName = posDescription + PTR_SIZE;
		public static int posPhysicalAddress = posFriendlyName + PTR_SIZE;
		public static int posPhysicalAddressLength = posPhysicalAddress + MAX_ADAPTER_ADDRESS_LENGTH;
		public static int posFlags = posPhysicalAddressLength + 4;
		public static int posMtu = posFlags + 4;
		public static int posIfType = posMtu + 4;
		public static int posOperStatus = posIfType + 4;
		public static int posIpv6IfIndex = posOperStatus + 4;
		public static int posZoneIndices = posIpv6IfIndex + 4;
		/// <summary>
		/// The zone array takes 64 bytes; the offset after it is aligned for the pointer that
		/// follows, giving 176 with 8-byte pointers and 140 with 4-byte ones.
		/// </summary>
		public static int posFirstPrefix = Align(posZoneIndices + MAX_ZONE_INDICES * 4, PTR_SIZE);
		/// <summary>
		/// The link speeds are 64-bit, so this offset is rounded to 8 whatever the pointer size:
		/// 184 or 144.
		/// </summary>
		public static int posTransmitLinkSpeed = Align(posFirstPrefix + PTR_SIZE, 8);
		public static int posReceiveLinkSpeed = posTransmitLinkSpeed + 8;
		public static int posFirstWinsServerAddress = posReceiveLinkSpeed + 8;
		public static int posFirstGatewayAddress = posFirstWinsServerAddress + PTR_SIZE;
		public static int posIpv4Metric = posFirstGatewayAddress + PTR_SIZE;
		public static int posIpv6Metric = posIpv4Metric + 4;
		/// <summary>
		/// The LUID is 8 bytes and aligned the same way, at 224 or 176, which leaves Dhcpv4Server
		/// at 232 or 184.
		/// </summary>
		public static int posLuid = Align(posIpv6Metric + 4, 8);
		public static int posDhcpv4Server = posLuid + 8;
		/// <summary>
		/// Only the fields up to Dhcpv4Server are read; the record goes on, so the first query
		/// always grows the block.
		/// </summary>
		public static int structSize = posDhcpv4Server + SOCKET_ADDRESS_SIZE;

		protected override int Size {
			get {return structSize;}
		}

		/// <summary>
		/// Queries GetAdaptersAddresses; this record is the head of the adapter list.
		/// </summary>
		public IP_ADAPTER_ADDRESSES() : base() {
			Fill(delegate(IntPtr buffer, ref int len) {
				// GetAdaptersAddresses takes and returns uint while the delegate Fill calls works
				// in int, so the length is converted on both sides of the call and the result is
				// cast back to int.
				uint size = (uint)len;
				int rc = (int)CIPHlpAPI.GetAdaptersAddresses(AF_UNSPEC, GAA_FLAGS, IntPtr.Zero, buffer, ref size);
				len = (int)size;
				return rc;
			}, 111);
		}

		public IP_ADAPTER_ADDRESSES(bool dispose, IntPtr ptr) : base(dispose, ptr) {
		}

		public IP_ADAPTER_ADDRESSES Next {
			get {return View(ReadIntPtr(posNext), p => new IP_ADAPTER_ADDRESSES(false, p));}
		}

		public int IfIndex {
			get {return ReadInt32(posIfIndex);}
		}

		public string AdapterName {
			// Held as a pointer, not inline, so it is followed and decoded as an ANSI string.
			get {return Marshal.PtrToStringAnsi(ReadIntPtr(posAdapterName));}
		}

		public PIP_ADAPTER_UNICAST_ADDRESS FirstUnicastAddress {
			// Unicast entries have a longer layout than DNS server entries, so they get their own
			// wrapper type, built with dispose false.
			get {return View(ReadIntPtr(posFirstUnicastAddress), p => new PIP_ADAPTER_UNICAST_ADDRESS(false, p));}
		}

		public PIP_ADAPTER_DNS_SERVER_ADDRESS FirstDnsServerAddress {
			// The pointer read here heads a chain that ParseAdapterAddresses walks through Next.
			get {return ReadAdapterDnsServerAddress(ReadIntPtr(posFirstDnsServerAddress));}
		}

		/// <summary>
		/// A wide-character string.
		/// </summary>
		public string Description {
			get {return Marshal.PtrToStringUni(ReadIntPtr(posDescription));}
		}

		public byte[] PhysicalAddress {
			// Reads the whole 8-byte buffer; PhysicalAddressLength says how many bytes count.
			get {return ReadBytes(posPhysicalAddress, MAX_ADAPTER_ADDRESS_LENGTH);}
		}

		public int PhysicalAddressLength {
			get {return ReadInt32(posPhysicalAddressLength);}
		}

		public int Flags {
			// Bit flags; AdapterFlags.DhcpEnabled is the one tested.
			get {return ReadInt32(posFlags);}
		}

		public int IfType {
			get {return ReadInt32(posIfType);}
		}

		public int[] ZoneIndices {
			get {
				// Copies all 16 entries into a new array on every read, so a caller that wants one
				// element still reads all 16.
				int[] zones = new int[MAX_ZONE_INDICES];
				for (int i = 0; i < zones.Length; i++)
					zones[i] = ReadInt32(posZoneIndices + i * 4);
				return zones;
			}
		}

		public IP_ADAPTER_PREFIX FirstPrefix {
			get {return ReadAdapterPrefix(ReadIntPtr(posFirstPrefix));}
		}

		/// <summary>
		/// WINS server and gateway entries share the layout of a DNS server entry.
		/// </summary>
		public PIP_ADAPTER_DNS_SERVER_ADDRESS FirstWinsServerAddress {
			get {return ReadAdapterDnsServerAddress(ReadIntPtr(posFirstWinsServerAddress));}
		}

		public PIP_ADAPTER_DNS_SERVER_ADDRESS FirstGatewayAddress {
			get {return ReadAdapterDnsServerAddress(ReadIntPtr(posFirstGatewayAddress));}
		}

		public IPAddress Dhcpv4Server {
			get {return ReadSocketAddress(posDhcpv4Server);}
		}
	}

	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class PIP_ADAPTER_UNICAST_ADDRESS: IPHlpApiStructBase {

		/// <summary>
		/// Same head as the other address entries; after the SOCKET_ADDRESS come six 4-byte fields
		/// and the one-byte on-link prefix length.
		/// </summary>
		public static int posLength = 0;
		public static int posFlags = posLength + 4;
		public static int posNext = posFlags + 4;
		public static int posAddress = posNext + PTR_SIZE;
		public static int posPrefixOrigin = posAddress + SOCKET_ADDRESS_SIZE;
		public static int posSuffixOrigin = posPrefixOrigin + 4;
		public static int posDadState = posSuffixOrigin + 4;
		public static int posValidLifetime = posDadState + 4;
		public static int posPreferredLifetime = posValidLifetime + 4;
		public static int posLeaseLifetime = posPreferredLifetime + 4;
		public static int posOnLinkPrefixLength = posLeaseLifetime + 4;
		/// <summary>
		/// The one-byte field is rounded up to an 8-byte boundary so the record ends aligned.
		/// </summary>
		public static int structSize = Align(posOnLinkPrefixLength + 1, 8);

		protected override int Size {
			get {return structSize;}
		}

		public PIP_ADAPTER_UNICAST_ADDRESS(bool dispose, IntPtr ptr) : base(dispose, ptr) {
		}

		public PIP_ADAPTER_UNICAST_ADDRESS Next {
			get {return View(ReadIntPtr(posNext), p => new PIP_ADAPTER_UNICAST_ADDRESS(false, p));}
		}

		public IPAddress Address {
			get {return ReadSocketAddress(posAddress);}
		}

		/// <summary>
		/// Seconds the address is leased for; 0xffffffff means without end.
		/// </summary>
		public uint LeaseLifetime {
			// The 4 bytes are read signed and cast, keeping the bit pattern: a stored -1 becomes
			// 4294967295.
			get {return (uint)ReadInt32(posLeaseLifetime);}
		}
	}
}

using System;
using System.Net;

namespace nsoftware.Sys.Internal.Private {
	/*****************************************************************************/

	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class PIP_ADAPTER_DNS_SERVER_ADDRESS: IPHlpApiStructBase {

		/// <summary>
		/// Byte offsets into the native record; PTR_SIZE makes the layout match the 32- or 64-bit
		/// process, so every later offset shifts with it.
		/// </summary>
		public static int posLength = 0;
		public static int posFlags = posLength + 4;
		public static int posNext = posFlags + 4;
		public static int posAddress = posNext + PTR_SIZE;

		/// <summary>
		/// The address field is taken as a pointer followed by a 4-byte length, hence PTR_SIZE + 4.
		/// </summary>
		public static int structSize = posAddress + (PTR_SIZE + 4);

		protected override int Size {
			get {return structSize;}
		}

		public PIP_ADAPTER_DNS_SERVER_ADDRESS(bool dispose, IntPtr ptr) : base(dispose, ptr) {
		}
			
		public long Alignment {
			// Reads the 8 bytes that overlay Length and Flags as one value.
			get {return ReadLong(posLength, 8);}
		}
		
		public int Length {
			get {return ReadInt32(posLength);}
		}

		public PIP_ADAPTER_DNS_SERVER_ADDRESS Next {
			// The next record is reached through the pointer stored at posNext, so each wrapper
			// views memory it does not allocate.
			get {return ReadAdapterDnsServerAddress(ReadIntPtr(posNext));}
		}

		public IPAddress Address {
			get {return ReadSocketAddress(posAddress);}
		}
	}
	
	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class IP_ADAPTER_PREFIX: IPHlpApiStructBase {
		
		public static int posLength = 0;
		public static int posFlags = posLength + 4;
		public static int posNext = posFlags + 4;
		public static int posAddress = posNext + PTR_SIZE;
		/// <summary>
		/// The prefix length sits after the pointer-plus-length address field, so it moves with
		/// PTR_SIZE as well.
		/// </summary>
		public static int posPrefixLength = posAddress + (PTR_SIZE + 4);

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
			get {return ReadAdapterPrefix(ReadIntPtr(posNext));}
		}

		public IPAddress Address {
			get {return ReadSocketAddress(posAddress);}
		}

		public int PrefixLength {
			get {return ReadInt32(posPrefixLength);}
		}
	}
	
	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class IP_ADAPTER_DNS_SUFFIX: IPHlpApiStructBase {

		private const int MAX_DNS_SUFFIX_STRING_LENGTH = 256;

		public static int posNext = 0;
		public static int posSuffix = posNext + PTR_SIZE;

		/// <summary>
		/// The suffix is an inline fixed buffer of MAX_DNS_SUFFIX_STRING_LENGTH bytes, not a
		/// pointer, so Suffix never reads past it.
		/// </summary>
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
			get {return ReadCString(posSuffix, MAX_DNS_SUFFIX_STRING_LENGTH);}
		}
	}
	
	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class FIXED_INFO: IPHlpApiStructBase {
		
		// Bytes
		public static int posHostName = 0;
		/// <summary>
		/// Host and domain names are inline buffers of 128 + 4 bytes each; the string readers below
		/// use the gap between offsets as their maximum length.
		/// </summary>
		public static int posDomainName = posHostName + (128 + 4);
		public static int posCurrentDnsServer = posDomainName + (128 + 4);	// 4 or 8
		public static int posDnsServerList = posCurrentDnsServer + PTR_SIZE;	// IP_ADDR_STRING.structSize
		/// <summary>
		/// The first DNS server entry is embedded in place, so its whole size comes before
		/// NodeType.
		/// </summary>
		public static int posNodeType = posDnsServerList + IP_ADDR_STRING.structSize;
																	// 4
		public static int posScopeId = posNodeType + 4;					// 256 + 4
		public static int posEnableRouting = posScopeId + (256 + 4);		// 4
		public static int posEnableProxy = posEnableRouting + 4;			// 4
		public static int posEnableDns = posEnableProxy + 4;				// 4
		
		/// <summary>
		/// Only the starting buffer size; the constructor grows the buffer if the call asks for
		/// more.
		/// </summary>
		public static int structSize = posEnableDns + 4;

		protected override int Size {
			get {return structSize;}
		}

		public FIXED_INFO() : base() {
			int len = structSize;

			// The first call uses the minimum size; on 111 the call has written the size it needs
			// into len, the buffer is grown to it and the call is made once more.
			int rc = CIPHlpAPI.GetNetworkParams(this.ptr, ref len);

			if (rc == 111) {
				ReAlloc(len);
				rc = CIPHlpAPI.GetNetworkParams(this.ptr, ref len);
			}
			
			// Any other non-zero code, including a second failure after growing, is raised as an
			// exception.
			if (rc != 0) {
				throw new CSystemException(rc);
			}
		}

		public string HostName {
			get {return ReadCString(posHostName, posDomainName - posHostName);}
		}

		public string DomainName {
			get {return ReadCString(posDomainName, posCurrentDnsServer - posDomainName);}
		}

		public IP_ADDR_STRING CurrentDnsServer {
			// Reached through a stored pointer, unlike DnsServerList, which is read from the
			// embedded entry.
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

		public static int posIndex = 0;
		public static int posName = posIndex + 4;
		/// <summary>
		/// Name is a fixed array of 256 characters whose byte width depends on CHAR_WIDTH.
		/// </summary>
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
			get {return ReadCString(posName, structSize - posName);}
		}
	}
	
	/*****************************************************************************/
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class IP_INTERFACE_INFO : IPHlpApiStructBase {

		public static int posNumAdapters = 0;
		public static int posAdapter = posNumAdapters + 4;
		/// <summary>
		/// Sized for a count plus one map entry; more adapters need the larger buffer that the
		/// constructor requests.
		/// </summary>
		public static int structSize = posAdapter + IP_ADAPTER_INDEX_MAP.structSize;

		public IP_INTERFACE_INFO(): base() {
			int len = structSize;

			int rc = CIPHlpAPI.GetInterfaceInfo(this.ptr, ref len);

			// Here the grow-and-retry signal is 122, not 111 as in FIXED_INFO; len then holds the
			// size needed.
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
			get {return new AdapterIndexer(this);}
		}

		public class AdapterIndexer {
			private IP_INTERFACE_INFO ipInterfaceInfo;

			public AdapterIndexer(IP_INTERFACE_INFO ipInterfaceInfo) {
				this.ipInterfaceInfo = ipInterfaceInfo;
			}

			public IP_ADAPTER_INDEX_MAP this[int index]	{
				get {
					// Index 0 is always let through, even when NumAdapters is 0.
					if (index >= ipInterfaceInfo.NumAdapters && index > 0) throw new Exception("IP_ADAPTER_INDEX_MAP index out of range.");
					IntPtr indexPtr = ipInterfaceInfo.ptr;
					// Entries are laid out back to back after the count, e.g. index 2 begins at
					// posAdapter + 2 * IP_ADAPTER_INDEX_MAP.structSize.
					indexPtr = new IntPtr(indexPtr.ToInt64() + posAdapter + ((index) * IP_ADAPTER_INDEX_MAP.structSize));
					// The entry points into the parent's buffer, so it must not be used after the
					// parent is gone.
					return new IP_ADAPTER_INDEX_MAP(false, indexPtr);
				}
			}
		}
	}
}

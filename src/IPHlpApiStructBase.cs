using System;
using System.Net;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Private {
	/*****************************************************************************/

	/// <summary>
	/// Base of the IP Helper records. Offsets follow the Windows headers for the process's pointer
	/// size; a record reached through a pointer is a view into its owner's block, and a zero
	/// pointer reads as null.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public abstract class IPHlpApiStructBase : NativeStructBase {

		/// <summary>
		/// Bytes per character of the inline name arrays, as 256 * CHAR_WIDTH bytes hold the
		/// 128 WCHARs of IP_ADAPTER_INDEX_MAP.Name.
		/// </summary>
		protected static readonly int CHAR_WIDTH = 1;

		/// <summary>
		/// SOCKET_ADDRESS: a sockaddr pointer and a 4-byte length, padded to pointer alignment.
		/// </summary>
		protected static readonly int SOCKET_ADDRESS_SIZE = Align(PTR_SIZE + 4, PTR_SIZE);

		// Windows' address family numbers in a sockaddr.
		private const short AF_INET = 2;
		private const short AF_INET6 = 23;

		protected IPHlpApiStructBase() : base() {
		}

		protected IPHlpApiStructBase(bool dispose, IntPtr ptr) : base(dispose, ptr) {
		}

		/// <summary>
		/// Rounds pos up to a multiple of to, as the native compiler pads a field.
		/// </summary>
		protected static int Align(int pos, int to) {
			return (pos + to - 1) / to * to;
		}

		protected delegate int Query(IntPtr buffer, ref int len);

		/// <summary>
		/// Calls query with the block; when it answers overflow it has written the size it needs
		/// into len, so the block is grown to it and the call is made once more. Any other
		/// non-zero code is raised.
		/// </summary>
		protected void Fill(Query query, int overflow) {
			int len = Size;
			int rc = query(this.ptr, ref len);

			if (rc == overflow) {
				ReAlloc(len);
				rc = query(this.ptr, ref len);
			}

			if (rc != 0) {
				throw new CSystemException(rc);
			}
		}

		/// <summary>
		/// Wraps p in a view that keeps this record's owner alive; a zero pointer gives null.
		/// </summary>
		protected T View<T>(IntPtr p, Func<IntPtr, T> wrap) where T : IPHlpApiStructBase {
			if (p == IntPtr.Zero) {
				return null;
			}
			T view = wrap(p);
			view.owner = (owner != null ? owner : this);
			return view;
		}

		/// <summary>
		/// Reads the SOCKET_ADDRESS at pos: null when it has no sockaddr or an unknown family.
		/// </summary>
		protected IPAddress ReadSocketAddress(int pos) {
			IntPtr sockaddr = ReadIntPtr(pos);
			if (sockaddr == IntPtr.Zero) {
				return null;
			}

			byte[] address;
			switch (Marshal.ReadInt16(sockaddr)) {
				case AF_INET:
					address = new byte[4];
					Marshal.Copy(sockaddr + 4, address, 0, 4);
					return new IPAddress(address);
				case AF_INET6:
					address = new byte[16];
					Marshal.Copy(sockaddr + 8, address, 0, 16);
					return new IPAddress(address, (uint)Marshal.ReadInt32(sockaddr, 24));
				default:
					return null;
			}
		}

		protected IP_ADDR_STRING ReadAddrString(IntPtr p) {
			return View(p, q => new IP_ADDR_STRING(false, q));
		}

		/// <summary>
		/// Reads an IP_ADDR_STRING embedded in this record at pos.
		/// </summary>
		protected IP_ADDR_STRING ReadAddrString(int pos) {
			return ReadAddrString(this.ptr + pos);
		}

		protected PIP_ADAPTER_DNS_SERVER_ADDRESS ReadAdapterDnsServerAddress(IntPtr p) {
			return View(p, q => new PIP_ADAPTER_DNS_SERVER_ADDRESS(false, q));
		}

		protected IP_ADAPTER_PREFIX ReadAdapterPrefix(IntPtr p) {
			return View(p, q => new IP_ADAPTER_PREFIX(false, q));
		}

		protected IP_ADAPTER_DNS_SUFFIX ReadAdapterDnsSuffix(IntPtr p) {
			return View(p, q => new IP_ADAPTER_DNS_SUFFIX(false, q));
		}
	}
}

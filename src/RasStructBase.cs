using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Private {
	#region RasBase
	/// <summary>
	/// Base of the RAS records: a zeroed native block of Size bytes whose size field, where the
	/// record has one, is stamped with Size. The strings are ANSI, each slot its maximum length
	/// plus TERM bytes.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class RasBase : NativeStructBase
	{
		#region Class Variables
		/// <summary>
		/// The platform the record lengths are chosen for: anything but Win32NT takes the Win98
		/// lengths.
		/// </summary>
		protected static PlatformID os = Environment.OSVersion.Platform;
		/// <summary>
		/// Bytes of a string terminator.
		/// </summary>
		protected const int TERM = 1;

		protected const int RAS_MaxEntryName = 256;
		protected const int RAS_MaxDeviceName = 128;
		protected const int RAS_MaxDeviceType = 16;
		protected const int RAS_MaxPhoneNumber = 128;
		protected const int RAS_MaxCallbackNumber = RAS_MaxPhoneNumber;
		protected const int RAS_MaxAreaCode = 10;
		protected const int RAS_MaxPadType = 32;
		protected const int RAS_MaxX25Address = 200;
		protected const int RAS_MaxFacilities = 200;
		protected const int RAS_MaxUserData = 200;
		/// <summary>
		/// MAX_PATH.
		/// </summary>
		protected const int RAS_MaxPath = 260;
		protected const int UNLEN = 256;
		protected const int PWLEN = 256;
		protected const int DNLEN = 15;
		#endregion

		/// <summary>
		/// Offset of the record's size field; -1 where the record has none.
		/// </summary>
		protected virtual int posStructSize
		{
			get {return -1;}
		}

		#region Constructors
		protected RasBase()
		{
			if (posStructSize >= 0)
				WriteInt32(posStructSize, Size);
		}
		#endregion
	}
	#endregion

	#region RASIPADDR Structure
	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	public struct RASIPADDR
	{
		public byte a;
		public byte b;
		public byte c;
		public byte d;
	}
	#endregion

	#region GUID Structure
	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	public struct GUID
	{
		public int Data1;
		public short Data2;
		public short Data3;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public byte[] Data4;
	}
	#endregion

	#region RASCONNSTATE Enumeration
	[EditorBrowsable(EditorBrowsableState.Never)]
	public enum RASCONNSTATE
	{
		RASCS_OpenPort = 0,
		RASCS_PortOpened,
		RASCS_ConnectDevice,
		RASCS_DeviceConnected,
		RASCS_AllDevicesConnected,
		RASCS_Authenticate,
		RASCS_AuthNotify,
		RASCS_AuthRetry,
		RASCS_AuthCallback,
		RASCS_AuthChangePassword,
		RASCS_AuthProject,
		RASCS_AuthLinkSpeed,
		RASCS_AuthAck,
		RASCS_ReAuthenticate,
		RASCS_Authenticated,
		RASCS_PrepareForCallback,
		RASCS_WaitForModemReset,
		RASCS_WaitForCallback,
		RASCS_Projected,
		RASCS_StartAuthentication,
		RASCS_CallbackComplete,
		RASCS_LogonNetwork,
		RASCS_SubEntryConnected,
		RASCS_SubEntryDisconnected,
		RASCS_Interactive = 0x1000,
		RASCS_RetryAuthentication,
		RASCS_CallbackSetByCaller,
		RASCS_PasswordExpired,
		RASCS_InvokeEapUI,
		RASCS_Connected = 0x2000,
		RASCS_Disconnected
	}
	#endregion
}

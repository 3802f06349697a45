/*
 * Wraps RAS structures as byte buffers addressed by offset, one class per structure, each derived
 * from RasBase. Each class computes its field offsets as static fields, each one the previous
 * offset plus the previous field's width. It hands its total length to the base through the Size
 * override and, in most classes, the offset of its first field through posStructSize. Properties
 * read and write fields at those offsets through RasBase helpers, passing a maximum length for
 * strings. Several structures pick their size once, at type initialization, by comparing os with
 * PlatformID.Win32NT: NT gets the longer layout with extra trailing fields, and any other platform
 * gets the shorter 9x layout.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using nsoftware.Sys.Internal;

namespace nsoftware.Sys.Internal.Private {
	#region RASEAPINFO Structure
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RASEAPINFO : RasBase
	{
		/// <summary>
		/// RASEAPINFO overrides only Size, so the base class's posStructSize applies to it.
		/// </summary>
		protected override int Size
		{
			get {return RASEAPINFO.structSize;}
		}
		#region Class Variables
		/// <summary>
		/// Static initializers run in textual order, so each offset must be declared after the one
		/// it builds on. Moved above it, a field would read 0 from an offset not yet set. With
		/// PTR_SIZE of 8, posPBEapInfo is 4 and structSize is 12.
		/// </summary>
		public static int posSizeofEapInfo = 0;
		public static int posPBEapInfo = RASEAPINFO.posSizeofEapInfo + 4;
		public static int structSize = RASEAPINFO.posPBEapInfo + PTR_SIZE; 
		#endregion
		#region Constructors
		public RASEAPINFO()
		{
		}
		#endregion
	}
	#endregion
	
	#region RASDIALEXTENSIONS Structure
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RASDIALEXTENSIONS : RasBase
	{
		protected override int Size
		{
			get {return RASDIALEXTENSIONS.structSize;}
		}
		protected override int posStructSize
		{
			get {return RASDIALEXTENSIONS.posSize;}
		}
		#region Class Variables
		public static int posSize = 0;
		public static int posOptions = RASDIALEXTENSIONS.posSize + 4;
		/// <summary>
		/// The parent window handle and both reserved slots are PTR_SIZE wide, so their offsets
		/// shift with pointer width.
		/// </summary>
		public static int posHWNDParent = RASDIALEXTENSIONS.posOptions + 4;
		public static int posReserved = RASDIALEXTENSIONS.posHWNDParent + PTR_SIZE;		
		/// <summary>
		/// The 9x layout ends after the first reserved slot. posReserved1 starts exactly there, so
		/// the NT-only fields are appended after it.
		/// </summary>
		public static int sizeWin98 = RASDIALEXTENSIONS.posReserved + PTR_SIZE;
		public static int posReserved1 = RASDIALEXTENSIONS.sizeWin98;
		public static int posRasEapInfo = RASDIALEXTENSIONS.posReserved1 + PTR_SIZE;
		/// <summary>
		/// Embeds a whole RASEAPINFO, so its length comes from RASEAPINFO.structSize. Reading that
		/// field here runs RASEAPINFO's static initialization first.
		/// </summary>
		public static int sizeWinNT = RASDIALEXTENSIONS.posRasEapInfo + RASEAPINFO.structSize;
		/// <summary>
		/// Evaluated once, when the type initializes: Win32NT gets sizeWinNT, and every other
		/// platform gets sizeWin98.
		/// </summary>
		public static int structSize = RASDIALEXTENSIONS.os == PlatformID.Win32NT ? RASDIALEXTENSIONS.sizeWinNT : RASDIALEXTENSIONS.sizeWin98;
		#endregion
		#region Properties
		/// <summary>
		/// The only field exposed as a property; the window handle, reserved and EAP slots are
		/// sized but have no accessors.
		/// </summary>
		public int dwfOptions
		{
			get { return ReadInt32(RASDIALEXTENSIONS.posOptions); }
			set { this.WriteInt32(RASDIALEXTENSIONS.posOptions, value); }
		}
		#endregion
		#region Constructors
		public RASDIALEXTENSIONS()
		{
		}

		#endregion
	}
	#endregion
	
	#region RASDIALPARAMS Structure
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RASDIALPARAMS : RasBase
	{	
		/// <summary>
		/// Hands RasBase whichever of sizeWin98 or sizeWinNT was chosen for structSize when the
		/// type initialized.
		/// </summary>
		protected override int Size
		{
			get {return RASDIALPARAMS.structSize;}
		}
		protected override int posStructSize
		{
			get {return RASDIALPARAMS.posSize;}
		}
		#region Class Variables
		public static int posSize = 0;
		public static int posEntryName = RASDIALPARAMS.posSize + 4;
		/// <summary>
		/// Each string slot is its maximum length plus TERM, so posPhoneNumber = 4 +
		/// RAS_MaxEntryName + TERM.
		/// </summary>
		public static int posPhoneNumber = RASDIALPARAMS.posEntryName + RAS_MaxEntryName + TERM;
		public static int posCallbackNumber = RASDIALPARAMS.posPhoneNumber + RAS_MaxPhoneNumber + TERM;
		public static int posUserName = RASDIALPARAMS.posCallbackNumber + RAS_MaxCallbackNumber + TERM;
		public static int posPassword = RASDIALPARAMS.posUserName + UNLEN + TERM;
		public static int posDomain = RASDIALPARAMS.posPassword + PWLEN + TERM;		
		/// <summary>
		/// sizeWin98 and posSubEntry use the same expression, so the NT-only sub-entry and callback
		/// ID fields start where the 9x layout ends.
		/// </summary>
		public static int sizeWin98 = RASDIALPARAMS.posDomain + DNLEN + TERM;
		public static int posSubEntry = RASDIALPARAMS.posDomain + DNLEN + TERM;
		public static int posCallbackId = RASDIALPARAMS.posSubEntry + 4;
		public static int sizeWinNT = RASDIALPARAMS.posCallbackId + PTR_SIZE;
		/// <summary>
		/// The 9x size stops before posSubEntry, and no property here touches the NT-only fields.
		/// </summary>
		public static int structSize = RASDIALPARAMS.os == PlatformID.Win32NT ? RASDIALPARAMS.sizeWinNT : RASDIALPARAMS.sizeWin98;
		#endregion
		#region Properties
		public string szEntryName
		{	
			// Reads at posEntryName with RAS_MaxEntryName as the limit; the setter passes the same
			// limit to WriteCString.
			get { return this.ReadCString(RASDIALPARAMS.posEntryName, RAS_MaxEntryName); }
			set	{ this.WriteCString(RASDIALPARAMS.posEntryName, value, RAS_MaxEntryName); }
		}
		
		public string szPhoneNumber
		{	
			get { return this.ReadCString(RASDIALPARAMS.posPhoneNumber, RAS_MaxPhoneNumber); }
			set	{ this.WriteCString(RASDIALPARAMS.posPhoneNumber, value, RAS_MaxPhoneNumber); }
		}

		public string szCallbackNumber
		{	
			get { return this.ReadCString(RASDIALPARAMS.posCallbackNumber, RAS_MaxCallbackNumber); }
			set	{ this.WriteCString(RASDIALPARAMS.posCallbackNumber, value, RAS_MaxCallbackNumber); }
		}
		
		public string szUserName
		{	
			// Unlike the properties above, these use unqualified offsets, which resolve to
			// RASDIALPARAMS's own static fields.
			get { return this.ReadCString(posUserName, UNLEN); }
			set	{ this.WriteCString(posUserName, value, UNLEN); }
		}

		public string szPassword
		{	
			get { return this.ReadCString(posPassword, PWLEN); }
			set	{ WriteCString(posPassword, value, PWLEN); }
		}

		public string szDomain
		{	
			get { return this.ReadCString(posDomain, DNLEN); }
			set	{ this.WriteCString(posDomain, value, DNLEN); }
		}
		#endregion
		#region Constructors
		public RASDIALPARAMS()
		{
		}

		#endregion
	}
	#endregion
	
	#region RASENTRY Structure
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RASENTRY : RasBase
	{
		protected override int Size
		{
			get {return RASENTRY.structSize;}
		}
		protected override int posStructSize
		{
			get {return RASENTRY.posSize;}
		}
		#region Class Variables
		public static int posSize = 0;
		public static int posOptions = RASENTRY.posSize + 4;
		/// <summary>
		/// posCountryID has no property; dwCountryCode reads the next 4-byte slot.
		/// </summary>
		public static int posCountryID = RASENTRY.posOptions + 4;
		public static int posCountryCode = RASENTRY.posCountryID + 4;
		public static int posAreaCode = RASENTRY.posCountryCode + 4;
		public static int posLocalPhoneNumber = RASENTRY.posAreaCode + RAS_MaxAreaCode + TERM;
		/// <summary>
		/// posAlternateOffset takes 4 bytes. Each of the five address slots after it takes
		/// Marshal.SizeOf(typeof(RASIPADDR)) bytes.
		/// </summary>
		public static int posAlternateOffset = RASENTRY.posLocalPhoneNumber + RAS_MaxPhoneNumber + TERM;
		public static int posIpaddr = RASENTRY.posAlternateOffset + 4;
		public static int posIpaddrDns = RASENTRY.posIpaddr + Marshal.SizeOf(typeof(RASIPADDR));
		public static int posIpaddrDnsAlt = RASENTRY.posIpaddrDns + Marshal.SizeOf(typeof(RASIPADDR));
		public static int posIpaddrWins = RASENTRY.posIpaddrDnsAlt + Marshal.SizeOf(typeof(RASIPADDR));
		public static int posIpaddrWinsAlt = RASENTRY.posIpaddrWins + Marshal.SizeOf(typeof(RASIPADDR));
		public static int posFrameSize = RASENTRY.posIpaddrWinsAlt + Marshal.SizeOf(typeof(RASIPADDR));
		public static int posNetProtocols = RASENTRY.posFrameSize + 4;
		public static int posFramingProtocols = RASENTRY.posNetProtocols + 4;
		public static int posScript = RASENTRY.posFramingProtocols + 4;
		/// <summary>
		/// The script, autodial DLL and autodial function slots each advance by RAS_MaxPath alone,
		/// while the device and X.25 strings below also add TERM.
		/// </summary>
		public static int posAutodialDll = RASENTRY.posScript + RAS_MaxPath;
		public static int posAutodialFunc = RASENTRY.posAutodialDll + RAS_MaxPath;
		public static int posDeviceType = RASENTRY.posAutodialFunc + RAS_MaxPath;
		public static int posDeviceName = RASENTRY.posDeviceType + RAS_MaxDeviceType + TERM;
		public static int posX25PadType = RASENTRY.posDeviceName + RAS_MaxDeviceName + TERM;
		public static int posX25Address = RASENTRY.posX25PadType + RAS_MaxPadType + TERM;
		public static int posX25Facilities = RASENTRY.posX25Address + RAS_MaxX25Address + TERM;
		public static int posX25UserData = RASENTRY.posX25Facilities + RAS_MaxFacilities + TERM;
		public static int posChannels = RASENTRY.posX25UserData + RAS_MaxUserData + TERM;
		public static int posReserved1 = RASENTRY.posChannels + 4;
		public static int posReserved2 = RASENTRY.posReserved1 + 4;
		/// <summary>
		/// As in RASDIALPARAMS, sizeWin98 equals posSubEntries. The seven NT-only 4-byte fields
		/// from posSubEntries to posIdleDisconnectSeconds therefore make sizeWinNT 28 bytes longer.
		/// </summary>
		public static int sizeWin98 = RASENTRY.posReserved2 + 4;
		public static int posSubEntries = RASENTRY.posReserved2 + 4;
		public static int posDialMode = RASENTRY.posSubEntries + 4;
		public static int posDialExtraPercent = RASENTRY.posDialMode + 4;
		public static int posDialExtraSampleSeconds = RASENTRY.posDialExtraPercent + 4;
		public static int posHangUpExtraPercent = RASENTRY.posDialExtraSampleSeconds + 4;
		public static int posHangUpExtraSampleSeconds = RASENTRY.posHangUpExtraPercent + 4;
		public static int posIdleDisconnectSeconds = RASENTRY.posHangUpExtraSampleSeconds + 4;
		public static int sizeWinNT = RASENTRY.posIdleDisconnectSeconds + 4;
		public static int structSize = RASENTRY.os == PlatformID.Win32NT ? sizeWinNT : sizeWin98;
		#endregion
		#region Properties
		public int dwfOptions
		{	
			get { return ReadInt32(RASENTRY.posOptions); }
			set { this.WriteInt32(RASENTRY.posOptions, value); }
		}

		public int dwCountryCode
		{	
			get { return ReadInt32(RASENTRY.posCountryCode); }
			set { this.WriteInt32(RASENTRY.posCountryCode, value); }
		}
	
		public string szLocalPhoneNumber
		{
			get { return ReadCString(RASENTRY.posLocalPhoneNumber, RAS_MaxPhoneNumber); }
			set { this.WriteCString(RASENTRY.posLocalPhoneNumber, value, RAS_MaxPhoneNumber); }
		}
		/// <summary>
		/// Reads and writes the first 4 bytes of its RASIPADDR slot as one Int32. No property
		/// covers posIpaddrDnsAlt or posIpaddrWinsAlt.
		/// </summary>
		public int ipaddr
		{
			get { return this.ReadInt32(RASENTRY.posIpaddr); }
			set { this.WriteInt32(RASENTRY.posIpaddr, value); }
		}

		public int ipaddrDns
		{
			get { return this.ReadInt32(RASENTRY.posIpaddrDns); }
			set { this.WriteInt32(RASENTRY.posIpaddrDns, value); }
		}

		public int ipaddrWins
		{
			get { return this.ReadInt32(RASENTRY.posIpaddrWins); }
			set { this.WriteInt32(RASENTRY.posIpaddrWins, value); }
		}
			
		public int dwfNetProtocols
		{	
			get { return ReadInt32(RASENTRY.posNetProtocols); }
			set { this.WriteInt32(RASENTRY.posNetProtocols, value); }
		}

		public int dwFramingProtocol
		{	
			get { return ReadInt32(RASENTRY.posFramingProtocols); }
			set { this.WriteInt32(RASENTRY.posFramingProtocols, value); }
		}
				
		public string szDeviceType
		{	
			get { return ReadCString(RASENTRY.posDeviceType, RAS_MaxDeviceType); }
			// Device type and device name go through WriteCString with their own limits,
			// RAS_MaxDeviceType and RAS_MaxDeviceName.
			set { this.WriteCString(RASENTRY.posDeviceType, value, RAS_MaxDeviceType); }
		}

		public string szDeviceName
		{	
			get { return ReadCString(RASENTRY.posDeviceName, RAS_MaxDeviceName); }
			set { this.WriteCString(RASENTRY.posDeviceName, value, RAS_MaxDeviceName); }
		}		
		#endregion
		#region Constructors
		public RASENTRY()
		{
		}

		#endregion
	}
	#endregion
	#region RASAUTODIALENTRY Structure
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RASAUTODIALENTRY : RasBase
	{	
		protected override int Size
		{
			get {return RASAUTODIALENTRY.structSize;}
		}
		protected override int posStructSize
		{
			get {return RASAUTODIALENTRY.posSize;}
		}
		#region Class Variables
		public static int posSize = 0;
		public static int posFlags = RASAUTODIALENTRY.posSize + 4;
		public static int posDialingLoc = RASAUTODIALENTRY.posFlags + 4;
		public static int posEntry = RASAUTODIALENTRY.posDialingLoc + 4;		
		/// <summary>
		/// Fixed size with no platform branch: three 4-byte fields, then the entry name, so
		/// structSize = 12 + RAS_MaxEntryName + TERM.
		/// </summary>
		public static int structSize = RASAUTODIALENTRY.posEntry + RAS_MaxEntryName + TERM;
		#endregion
		#region Properties
		public int dwFlags
		{	
			get { return ReadInt32(RASAUTODIALENTRY.posFlags); }
			set { this.WriteInt32(RASAUTODIALENTRY.posFlags, value); }
		}

		public int dwDialingLocation
		{	
			get { return ReadInt32(RASAUTODIALENTRY.posDialingLoc); }
			set { this.WriteInt32(RASAUTODIALENTRY.posDialingLoc, value); }
		}

		public string szEntry
		{	
			get { return ReadCString(RASAUTODIALENTRY.posEntry, RAS_MaxEntryName); }
			set	{ this.WriteCString(RASAUTODIALENTRY.posEntry, value, RAS_MaxEntryName); }
		}		
		#endregion
		#region Constructors
		public RASAUTODIALENTRY()
		{
		}
		#endregion
	}
	#endregion
	#region RASENTRYNAME Structure
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RASENTRYNAME : RasBase
	{
		protected override int Size
		{
			get {return RASENTRYNAME.structSize;}
		}
		protected override int posStructSize
		{
			get {return RASENTRYNAME.posSize;}
		}
		#region Class Variables
		public static int posSize = 0;
		public static int posEntryName = RASENTRYNAME.posSize + 4;
		/// <summary>
		/// Only the size field and the entry name, so structSize = 4 + RAS_MaxEntryName + TERM.
		/// </summary>
		public static int structSize = RASENTRYNAME.posEntryName + RAS_MaxEntryName + TERM;
		#endregion
		#region Properties
		public string szEntryName
		{	
			get { return ReadCString(RASENTRYNAME.posEntryName, RAS_MaxEntryName); }
			set	{ this.WriteCString(RASENTRYNAME.posEntryName, value, RAS_MaxEntryName); }
		}		
		#endregion
		#region Constructors
		public RASENTRYNAME()
		{
		}
		#endregion
	}
	#endregion	
	#region RASCREDENTIALS
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RASCREDENTIALS : RasBase
	{
		protected override int Size
		{
			get {return RASCREDENTIALS.structSize;}
		}
		protected override int posStructSize
		{
			get {return RASCREDENTIALS.posSize;}
		}
		#region Class Variables
		public static int posSize = 0;
		/// <summary>
		/// dwMask sits before the strings in the layout, even though its property is declared last.
		/// </summary>
		public static int posMask = RASCREDENTIALS.posSize + 4;
		public static int posUserName = RASCREDENTIALS.posMask + 4;
		public static int posPassword = RASCREDENTIALS.posUserName + UNLEN + TERM;
		public static int posDomain = RASCREDENTIALS.posPassword + PWLEN + TERM;
		public static int structSize = RASCREDENTIALS.posDomain + DNLEN + TERM;
		#endregion
		#region Properties
		public string szUserName
		{	
			get { return ReadCString(RASCREDENTIALS.posUserName, UNLEN); }
			// The username, password and domain limits are UNLEN, PWLEN and DNLEN, the same ones
			// RASDIALPARAMS uses.
			set	{ this.WriteCString(RASCREDENTIALS.posUserName, value, UNLEN); }
		}

		public string szPassword
		{	
			get { return ReadCString(RASCREDENTIALS.posPassword, PWLEN); }
			set	{ this.WriteCString(RASCREDENTIALS.posPassword, value, PWLEN); }
		}

		public string szDomain
		{	
			get { return ReadCString(RASCREDENTIALS.posDomain, DNLEN); }
			set	{ this.WriteCString(RASCREDENTIALS.posDomain, value, DNLEN); }
		}

		public int dwMask
		{	
			get { return ReadInt32(RASCREDENTIALS.posMask); }
			set	{ this.WriteInt32(RASCREDENTIALS.posMask, value); }
		}
		#endregion
		#region Constructors
		public RASCREDENTIALS()
		{
		}

		#endregion
	}
	#endregion	
	#region RASCONN
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RASCONN : RasBase
	{
		/// <summary>
		/// These properties use offsets declared further down. That works because property bodies
		/// only run after the static initializers have finished.
		/// </summary>
		public string szDeviceType
		{
			get { return ReadCString(RASCONN.posDeviceType, RAS_MaxDeviceType); }
			set	{ this.WriteCString(RASCONN.posDeviceType, value, RAS_MaxDeviceType); }
		}

		public string szDeviceName
		{
			get { return ReadCString(RASCONN.posDeviceName, RAS_MaxDeviceName); }
			set	{ this.WriteCString(RASCONN.posDeviceName, value, RAS_MaxDeviceName); }
		}

		public string szPhonebook
		{
			get { return ReadCString(RASCONN.posPhonebook, RAS_MaxPath); }
			set	{ this.WriteCString(RASCONN.posPhonebook, value, RAS_MaxPath); }
		}
		#region Class Variables
		public static int posSize = 0;
		/// <summary>
		/// The handle slot starts IntPtr.Size bytes in and is IntPtr.Size bytes wide.
		/// </summary>
		public static int posConn = RASCONN.posSize + IntPtr.Size;
		/// <summary>
		/// Starts two pointer widths in: at 8 in a 32-bit process and at 16 in a 64-bit one. Every
		/// string offset below shifts with the process bitness.
		/// </summary>
		public static int posEntryName = RASCONN.posConn + IntPtr.Size;
		public static int posDeviceType = RASCONN.posEntryName + RAS_MaxEntryName + TERM;
		public static int posDeviceName = RASCONN.posDeviceType + RAS_MaxDeviceType + TERM;
		public static int posPhonebook = RASCONN.posDeviceName + RAS_MaxDeviceName + TERM;
		/// <summary>
		/// The phonebook path advances by RAS_MaxPath without TERM, and a GUID of
		/// Marshal.SizeOf(typeof(GUID)) bytes closes the structure.
		/// </summary>
		public static int posSubEntry = RASCONN.posPhonebook + RAS_MaxPath;
		public static int posGUIDEntry = RASCONN.posSubEntry + 4;
		public static int structSize = RASCONN.posGUIDEntry + Marshal.SizeOf(typeof(GUID));
		#endregion
		#region Properties
		protected override int Size {
			get {return RASCONN.structSize;}
		}
		protected override int posStructSize {
			get {return RASCONN.posSize;}
		}
		/// <summary>
		/// Read-only, so the handle can only come from a buffer that was already filled. It is read
		/// with the same pointer width that the offsets assume.
		/// </summary>
		public IntPtr hrasConn
		{
			get { return ReadIntPtr(RASCONN.posConn); }
		}

		public string szEntryName
		{
			get { return ReadCString(RASCONN.posEntryName, RAS_MaxEntryName); }
			set	{ this.WriteCString(RASCONN.posEntryName, value, RAS_MaxEntryName); }
		}
		#endregion
		#region Constructors
		public RASCONN()
		{
		}

		#endregion
	}
	#endregion
	#region RASDEVINFO
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RASDEVINFO : RasBase
	{
		protected override int Size
		{
			get {return RASDEVINFO.structSize;}
		}
		protected override int posStructSize
		{
			get {return RASDEVINFO.posSize;}
		}
		#region Class Variables
		public static int posSize = 0;
		public static int posDeviceType = RASDEVINFO.posSize + 4;
		/// <summary>
		/// structSize = 4 + RAS_MaxDeviceType + TERM + RAS_MaxDeviceName + TERM, with no platform
		/// branch.
		/// </summary>
		public static int posDeviceName = RASDEVINFO.posDeviceType + RAS_MaxDeviceType + TERM;
		public static int structSize = RASDEVINFO.posDeviceName + RAS_MaxDeviceName + TERM;
		#endregion
		#region Properties
		public string szDeviceType
		{	
			get { return this.ReadCString(RASDEVINFO.posDeviceType, RAS_MaxDeviceType); }
			set	{ this.WriteCString(RASDEVINFO.posDeviceType, value, RAS_MaxDeviceType); }
		}
				
		public string szDeviceName
		{	
			get { return this.ReadCString(RASDEVINFO.posDeviceName, RAS_MaxDeviceName); }
			set	{ this.WriteCString(RASDEVINFO.posDeviceName, value, RAS_MaxDeviceName); }
		}		
		#endregion
		#region Constructors
		public RASDEVINFO()
		{
		}

		#endregion
	}
	#endregion
	#region RASCONNSTATUS
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RASCONNSTATUS : RasBase
	{
		protected override int Size
		{
			get {return RASCONNSTATUS.structSize;}
		}
		protected override int posStructSize
		{
			get {return RASCONNSTATUS.posSize;}
		}
		#region Class Variables
		public static int posSize = 0;
		/// <summary>
		/// The state, error and device type fields follow the size field at offsets 4, 8 and 12.
		/// </summary>
		public static int posRasConnState = RASCONNSTATUS.posSize + 4;
		public static int posError = RASCONNSTATUS.posRasConnState + 4;
		public static int posDeviceType = RASCONNSTATUS.posError + 4;
		public static int posDeviceName = RASCONNSTATUS.posDeviceType + RAS_MaxDeviceType + TERM;
		/// <summary>
		/// Same device type and name tail as RASDEVINFO, but after three 4-byte fields instead of
		/// one.
		/// </summary>
		public static int structSize = RASCONNSTATUS.posDeviceName + RAS_MaxDeviceName + TERM;
		#endregion
		#region Properties
		public RASCONNSTATE RasConnState
		{	
			// The cast does not check the value, so an int outside the RASCONNSTATE members comes
			// back as an unnamed enum value.
			get { return (RASCONNSTATE)ReadInt32(RASCONNSTATUS.posRasConnState); }
			set { this.WriteInt32(RASCONNSTATUS.posRasConnState, (int)value); }
		}

		public int dwError
		{	
			get { return ReadInt32(RASCONNSTATUS.posError); }
			set { this.WriteInt32(RASCONNSTATUS.posError, value); }
		}
				
		public string szDeviceType
		{	
			get { return ReadCString(RASCONNSTATUS.posDeviceType, RAS_MaxDeviceType); }
			set { this.WriteCString(RASCONNSTATUS.posDeviceType, value, RAS_MaxDeviceType); }
		}

		public string szDeviceName
		{	
			get { return ReadCString(RASCONNSTATUS.posDeviceName, RAS_MaxDeviceName); }
			set { this.WriteCString(RASCONNSTATUS.posDeviceName, value, RAS_MaxDeviceName); }
		}		
		#endregion
		#region Constructors
		public RASCONNSTATUS()
		{
		}

		#endregion
	}
	#endregion
}

using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Private {
	#region SecHandle
	/// <summary>
	/// A credentials or context handle. It is a class, so the interop calls pin it and see what
	/// SSPI writes into it; null passes a NULL handle.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	public class SecHandle
	{
		public IntPtr dwLower;
		public IntPtr dwUpper;
	}
	#endregion

	#region SecBuffer
	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct SecBuffer
	{
		public int cbBuffer;
		public int BufferType;
		public void* pvBuffer;
	}
	#endregion

	#region SecBufferDesc
	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct SecBufferDesc
	{
		public int ulVersion;
		public int cBuffers;
		public SecBuffer* pBuffers;
	}
	#endregion

	#region SEC_WINNT_AUTH_IDENTITY
	/// <summary>
	/// User, domain and password handed to AcquireCredentialsHandle. The lengths count
	/// characters without the terminator; Flags tells ANSI (1) from Unicode (2) strings. The
	/// fields are blittable, so the record can be pinned.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	public class SEC_WINNT_AUTH_IDENTITY
	{
		public IntPtr User;
		public int UserLength;
		public IntPtr Domain;
		public int DomainLength;
		public IntPtr Password;
		public int PasswordLength;
		public int Flags;
	}
	#endregion
}

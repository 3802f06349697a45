using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace nsoftware.Sys.Internal.Private {
	#region NativeStructBase
	/// <summary>
	/// A native record read and written at byte offsets. It either owns a zeroed block of Size
	/// bytes, which Dispose frees, or views memory that another record owns.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class NativeStructBase : CInteropBase
	{
		public static readonly int PTR_SIZE = IntPtr.Size;

		internal IntPtr ptr = IntPtr.Zero;
		private bool dispose = false;
		/// <summary>
		/// The record that owns the block this one views. Holding it keeps the block from being
		/// freed by the owner's finalizer while the view is still read.
		/// </summary>
		internal NativeStructBase owner = null;

		protected abstract int Size {
			get;
		}

		/// <summary>
		/// Allocates a zeroed block of Size bytes, owned by this record.
		/// </summary>
		protected NativeStructBase() : this(true, IntPtr.Zero)
		{
			ReAlloc(Size);
		}

		/// <summary>
		/// Wraps ptr; the block is freed in Dispose only when dispose is set.
		/// </summary>
		protected NativeStructBase(bool dispose, IntPtr ptr)
		{
			this.dispose = dispose;
			this.ptr = ptr;
		}

		public static explicit operator IntPtr(NativeStructBase s)
		{
			return s.ptr;
		}

		/// <summary>
		/// Replaces the block with a zeroed one of size bytes; the old contents are not kept.
		/// </summary>
		protected void ReAlloc(int size)
		{
			Free();
			ptr = Marshal.AllocHGlobal(size);
			Marshal.Copy(new byte[size], 0, ptr, size);
			dispose = true;
		}

		private void Free()
		{
			if (dispose && ptr != IntPtr.Zero)
				Marshal.FreeHGlobal(ptr);
			ptr = IntPtr.Zero;
		}

		/// <summary>
		/// Runs from the finalizer too, so it may run more than once.
		/// </summary>
		public override void Dispose()
		{
			Free();
			GC.SuppressFinalize(this);
		}

		protected int ReadInt32(int pos)
		{
			return Marshal.ReadInt32(ptr, pos);
		}

		protected void WriteInt32(int pos, int value)
		{
			Marshal.WriteInt32(ptr, pos, value);
		}

		protected IntPtr ReadIntPtr(int pos)
		{
			return Marshal.ReadIntPtr(ptr, pos);
		}

		protected byte[] ReadBytes(int pos, int len)
		{
			byte[] result = new byte[len];
			Marshal.Copy(ptr + pos, result, 0, len);
			return result;
		}

		/// <summary>
		/// Reads an unsigned little-endian value of len bytes, at most 8.
		/// </summary>
		protected long ReadLong(int pos, int len)
		{
			byte[] value = new byte[8];
			Marshal.Copy(ptr + pos, value, 0, len);
			return BitConverter.ToInt64(value, 0);
		}

		/// <summary>
		/// Reads a string of the platform's ANSI code page (UTF-8 on Unix), ending at its
		/// terminator or after max bytes.
		/// </summary>
		protected string ReadCString(int pos, int max)
		{
			int len = 0;
			while (len < max && Marshal.ReadByte(ptr, pos + len) != 0)
				len++;
			return Encoding.Default.GetString(ReadBytes(pos, len));
		}

		/// <summary>
		/// Writes at most max bytes of value and then its terminator, so a slot of max + TERM
		/// bytes is never overrun.
		/// </summary>
		protected void WriteCString(int pos, string value, int max)
		{
			byte[] bytes = Encoding.Default.GetBytes(value == null ? "" : value);
			int len = Math.Min(bytes.Length, max);
			Marshal.Copy(bytes, 0, ptr + pos, len);
			Marshal.WriteByte(ptr, pos + len, 0);
		}
	}
	#endregion

	#region CSystemException
	/// <summary>
	/// Raised for a non-zero Win32 error code returned by a native call.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class CSystemException : Exception
	{
		public CSystemException(int code) : base("System error " + code + ".")
		{
			HResult = code;
		}
	}
	#endregion
}

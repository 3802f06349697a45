using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Private;
using Xunit;

public class RasRecordTests
{
	[Fact]
	public void DialParamsAreStampedSetAndReadThroughTheirPointer()
	{
		using (RASDIALPARAMS p = new RASDIALPARAMS()) {
			// Not Win32NT here, so the record takes its Win98 length, stamped in its size field.
			Assert.Equal(RASDIALPARAMS.sizeWin98, RASDIALPARAMS.structSize);
			Assert.Equal(RASDIALPARAMS.structSize, Marshal.ReadInt32((IntPtr)p, RASDIALPARAMS.posSize));

			p.szEntryName = "office";
			p.szPhoneNumber = "5551234";
			p.szCallbackNumber = "5559876";
			p.szUserName = "alice";
			p.szPassword = "secret";
			p.szDomain = "CORP";

			Assert.Equal("office", p.szEntryName);
			Assert.Equal("5559876", p.szCallbackNumber);
			Assert.Equal("alice", p.szUserName);
			Assert.Equal("secret", p.szPassword);
			Assert.Equal("CORP", p.szDomain);
			Assert.Equal("5551234", Marshal.PtrToStringAnsi((IntPtr)p + RASDIALPARAMS.posPhoneNumber));

			// A string longer than its slot is cut to the slot and leaves the next field alone.
			p.szEntryName = new string('e', 300);
			Assert.Equal(new string('e', RASDIALPARAMS.posPhoneNumber - RASDIALPARAMS.posEntryName - 1), p.szEntryName);
			Assert.Equal("5551234", p.szPhoneNumber);
		}
	}

	[Fact]
	public void SizeFieldAndEntryNameFollowEachRecordsLayout()
	{
		using (RASAUTODIALENTRY entry = new RASAUTODIALENTRY())
		using (RASEAPINFO eap = new RASEAPINFO()) {
			Assert.Equal(RASAUTODIALENTRY.structSize, Marshal.ReadInt32((IntPtr)entry, RASAUTODIALENTRY.posSize));
			// RASEAPINFO has no size field: its first field stays zero.
			Assert.Equal(0, Marshal.ReadInt32((IntPtr)eap, RASEAPINFO.posSizeofEapInfo));

			// The entry name keeps the last byte of its slot for the terminator.
			entry.dwFlags = 7;
			entry.szEntry = new string('n', 300);
			Assert.Equal(RASAUTODIALENTRY.structSize - RASAUTODIALENTRY.posEntry - 1, entry.szEntry.Length);
			Assert.Equal(7, entry.dwFlags);
		}
	}

	[Fact]
	public void ConnectionHandleIsPointerWideAndTheEntryNameFollowsIt()
	{
		using (RASCONN conn = new RASCONN()) {
			IntPtr handle = new IntPtr(IntPtr.Size == 8 ? 0x123456789ABCL : 0x12345678);
			Marshal.WriteIntPtr((IntPtr)conn, RASCONN.posConn, handle);
			conn.szEntryName = "office";

			Assert.Equal(handle, conn.hrasConn);
			Assert.Equal("office", conn.szEntryName);
		}
	}
}

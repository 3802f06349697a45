/*
 * Drives a client and a server CNTLMAuthManager in process through the three NTLM legs and
 * inspects the raw tokens. The checks cover message types, the user and domain fields of the
 * AUTHENTICATE, the server's final verdict, and when credentials and context are reused or
 * replaced.
 */
using System;
using System.Reflection;
using System.Text;
using nsoftware.Sys.Internal.Private;
using Xunit;

public class NtlmTests
{
	const string Host = "127.0.0.1";

	/// <summary>
	/// Checks the eight-byte NTLMSSP signature, then returns the message type at offset 8: 1 for
	/// NEGOTIATE, 2 for CHALLENGE and 3 for AUTHENTICATE.
	/// </summary>
	static int MessageType(byte[] token)
	{
		Assert.Equal("NTLMSSP\0", Encoding.ASCII.GetString(token, 0, 8));
		return BitConverter.ToInt32(token, 8);
	}

	// A security buffer of an NTLM message, read as UTF-16.
	static string Field(byte[] token, int at)
	{
		// The two-byte length at the field's offset and the four-byte payload offset four bytes
		// later locate the bytes. In an AUTHENTICATE, the domain field sits at 28 and the user
		// field at 36.
		return Encoding.Unicode.GetString(token, BitConverter.ToInt32(token, at + 4), BitConverter.ToUInt16(token, at));
	}

	// Runs the three legs; returns the AUTHENTICATE and the server's last answer.
	static byte[] Exchange(CNTLMAuthManager client, CNTLMAuthManager server, string user, string password, string serverPassword, out byte[] authenticate)
	{
		// The client opens with an empty token. The server logs on as "server" with its own
		// password, so the verdict turns on whether the client's password matches it.
		byte[] negotiate = client.GetAuthenticationToken("NTLM", user, null, password, Host, new byte[0]);
		byte[] challenge = server.GetAuthenticationToken("NTLM", "server", null, serverPassword, Host, negotiate);
		authenticate = client.GetAuthenticationToken("NTLM", user, null, password, Host, challenge);
		return server.GetAuthenticationToken("NTLM", "server", null, serverPassword, Host, authenticate);
	}

	[Fact]
	public void ClientSendsNegotiateThenAnswersTheChallenge()
	{
		using (CNTLMAuthManager client = new CNTLMAuthManager(false))
		using (CNTLMAuthManager server = new CNTLMAuthManager(true)) {
			byte[] negotiate = client.GetAuthenticationToken("NTLM", "alice", "CORP", "pw", Host, new byte[0]);
			Assert.Equal(1, MessageType(negotiate));

			byte[] challenge = server.GetAuthenticationToken("NTLM", "server", null, "pw", Host, negotiate);
			Assert.Equal(2, MessageType(challenge));

			byte[] authenticate = client.GetAuthenticationToken("NTLM", "alice", "CORP", "pw", Host, challenge);
			Assert.Equal(3, MessageType(authenticate));
			// A user name given apart from the domain lands unchanged in the user field.
			Assert.Equal("alice", Field(authenticate, 36));
		}
	}

	[Fact]
	public void ServerAcceptsTheRightPasswordAndRefusesAWrongOne()
	{
		byte[] authenticate;
		using (CNTLMAuthManager client = new CNTLMAuthManager(false))
		using (CNTLMAuthManager server = new CNTLMAuthManager(true)) {
			// Completion gives an empty token, refusal null.
			Assert.Empty(Exchange(client, server, "alice", "right", "right", out authenticate));
		}
		using (CNTLMAuthManager client = new CNTLMAuthManager(false))
		using (CNTLMAuthManager server = new CNTLMAuthManager(true)) {
			// A client password that differs from the server's is refused with null.
			Assert.Null(Exchange(client, server, "alice", "wrong", "right", out authenticate));
		}
	}

	[Fact]
	public void DomainAndUserAreSplitFromTheUserName()
	{
		byte[] authenticate;
		using (CNTLMAuthManager client = new CNTLMAuthManager(false))
		using (CNTLMAuthManager server = new CNTLMAuthManager(true)) {
			Exchange(client, server, "CORP\\alice", "pw", "pw", out authenticate);
			// With no separate domain, a backslash in the user name splits it into the domain and
			// user fields.
			Assert.Equal("CORP", Field(authenticate, 28));
			Assert.Equal("alice", Field(authenticate, 36));
		}
	}

	[Fact]
	public void CredentialsAreAcquiredAgainOnlyWhenTheyChange()
	{
		// The private credentials and context fields are read by reflection to see whether they
		// are replaced between exchanges.
		FieldInfo credentials = typeof(CNTLMAuthManager).GetField("credentials", BindingFlags.NonPublic | BindingFlags.Instance);
		FieldInfo context = typeof(CNTLMAuthManager).GetField("securityContext", BindingFlags.NonPublic | BindingFlags.Instance);
		byte[] authenticate;
		using (CNTLMAuthManager client = new CNTLMAuthManager(false)) {
			using (CNTLMAuthManager server = new CNTLMAuthManager(true))
				Assert.NotNull(Exchange(client, server, "alice", "old", "old", out authenticate));
			object handle = credentials.GetValue(client);

			using (CNTLMAuthManager server = new CNTLMAuthManager(true))
				Assert.NotNull(Exchange(client, server, "alice", "old", "old", out authenticate));
			// A second exchange with the same user and password keeps the same credentials object.
			Assert.Same(handle, credentials.GetValue(client));
			SecHandle oldContext = (SecHandle)context.GetValue(client);

			using (CNTLMAuthManager server = new CNTLMAuthManager(true))
				Assert.Null(Exchange(client, server, "alice", "new", "old", out authenticate));
			Assert.NotSame(handle, credentials.GetValue(client));
			// The old context was deleted, which clears its handle.
			Assert.Equal(IntPtr.Zero, oldContext.dwLower);
		}
	}

	[Fact]
	public void EmptyInputStartsANewExchange()
	{
		using (CNTLMAuthManager client = new CNTLMAuthManager(false))
		using (CNTLMAuthManager server = new CNTLMAuthManager(true)) {
			byte[] negotiate = client.GetAuthenticationToken("NTLM", "alice", null, "pw", Host, new byte[0]);
			// Only the first two legs run here, which leaves both managers midway before the full
			// exchange below.
			server.GetAuthenticationToken("NTLM", "server", null, "pw", Host, negotiate);

			// Midway through, an empty input starts again; the server takes a new NEGOTIATE too.
			byte[] authenticate;
			Assert.NotNull(Exchange(client, server, "alice", "pw", "pw", out authenticate));
		}
	}
}

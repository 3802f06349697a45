// One short example of the library: runs one library call per command and prints what it
// returns. The stand-ins of the Windows DLLs are copied beside it by the library's build.
using System;
using System.Collections;
using nsoftware.Sys.Internal.Private;

// Dispatches on the first argument to one library call and prints what it returns. Exit code is 0
// on success, 2 with a usage line for an unknown or absent command, and 1 when a call or argument
// fails. Later arguments are read by position with no count check, so a missing one raises
// IndexOutOfRangeException, which the catch turns into the error line and exit code 1.
try {
	string command = args.Length > 0 ? args[0] : "";
	switch (command) {
		case "params":
			Print(CIPHlpAPI.GetNetworkParams());
			break;
		case "adapters":
			ArrayList adapters = new ArrayList();
			// Any second argument other than "old" selects the newer adapter query, and each
			// record it returns is printed field by field.
			CIPHlpAPI.GetAdapterInfo(adapters, args.Length > 1 && args[1] == "old");
			foreach (object adapter in adapters) {
				Print(adapter);
				Console.WriteLine();
			}
			break;
		case "mac":
			Console.WriteLine(CIPHlpAPI.GetMacAddress(args[1]));
			break;
		case "release":
		case "renew":
			// Both commands share one call, and the flag tells release from renew; a non-numeric
			// index makes int.Parse raise, which ends in exit code 1.
			CIPHlpAPI.DHCPReleaseRenew(int.Parse(args[1]), command == "release");
			Console.WriteLine(command + " done");
			break;
		case "ntlm":
			Ntlm(args[1], args[2], args[3]);
			break;
		case "ras":
			using (RASDIALPARAMS p = new RASDIALPARAMS()) {
				p.szEntryName = args[1];
				p.szPhoneNumber = args[2];
				p.szUserName = args[3];
				Console.WriteLine("size: " + RASDIALPARAMS.structSize);
				Console.WriteLine("szEntryName: " + p.szEntryName);
				Console.WriteLine("szPhoneNumber: " + p.szPhoneNumber);
				Console.WriteLine("szUserName: " + p.szUserName);
			}
			break;
		default:
			Console.WriteLine("commands: params | adapters [old] | mac IP | release INDEX | renew INDEX | ntlm USER PASSWORD SERVER-PASSWORD | ras ENTRY PHONE USER");
			return 2;
	}
	return 0;
} catch (Exception e) {
	Console.WriteLine("error: " + e.Message);
	return 1;
}

// Uses reflection to print each public field of the record as name: value, so it works for any
// result type.
static void Print(object record)
{
	foreach (var field in record.GetType().GetFields())
		Console.WriteLine(field.Name + ": " + field.GetValue(record));
}

static void Ntlm(string user, string password, string serverPassword)
{
	using (CNTLMAuthManager client = new CNTLMAuthManager(false))
	using (CNTLMAuthManager server = new CNTLMAuthManager(true)) {
		// The client opens with an empty input, and each leg then feeds in the other side's last
		// token; the server's last answer is null when the two passwords disagree.
		byte[] negotiate = client.GetAuthenticationToken("NTLM", user, null, password, "127.0.0.1", new byte[0]);
		Console.WriteLine("NEGOTIATE: " + Convert.ToBase64String(negotiate));
		byte[] challenge = server.GetAuthenticationToken("NTLM", user, null, serverPassword, "127.0.0.1", negotiate);
		Console.WriteLine("CHALLENGE: " + Convert.ToBase64String(challenge));
		byte[] authenticate = client.GetAuthenticationToken("NTLM", user, null, password, "127.0.0.1", challenge);
		Console.WriteLine("AUTHENTICATE: " + Convert.ToBase64String(authenticate));
		byte[] verdict = server.GetAuthenticationToken("NTLM", user, null, serverPassword, "127.0.0.1", authenticate);
		Console.WriteLine(verdict != null ? "server: accepted" : "server: refused");
	}
}

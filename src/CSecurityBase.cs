/*
 * Declares SSPI status, buffer and credential constants, and routes each SSPI call to one of three
 * native libraries chosen by the running platform. Every function is imported three times under
 * suffixed private names. The internal static wrapper of the same name switches on
 * Environment.OSVersion.Platform: WinCE goes to secur32.dll, Win32Windows to schannel.dll, and
 * every other value, including Win32NT, to security.dll. Derived classes such as CNTLMAuthManager
 * call only the wrappers, which pass handles and buffer descriptors straight through and return
 * the native status unchanged.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.ComponentModel;
using nsoftware.Sys.Internal;

namespace nsoftware.Sys.Internal.Private {
	#region CSecurityBase	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class CSecurityBase : CInteropBase
	{	
		#region SSPI constants
		/// <summary>
		/// Declared uint because values such as 0x80090318 exceed int.MaxValue and could not be int
		/// constants.
		/// </summary>
		internal const uint SEC_E_OK = 0x00000000;
		internal const uint SEC_E_INTERNAL_ERROR = 0x00000547;
		internal const uint SEC_E_INCOMPLETE_MESSAGE = 0x80090318;
		internal const uint SEC_E_CONTEXT_EXPIRED = 0x80090317;
		internal const uint SEC_E_WRONG_PRINCIPAL = 0x80090322;
		internal const uint SEC_E_INCOMPLETE_CREDENTIALS = 0x80090320;
		
		/// <summary>
		/// Values for the usage argument of AcquireCredentialsHandle. SECPKG_CRED_BOTH is INBOUND |
		/// OUTBOUND, that is 1 | 2 = 3.
		/// </summary>
		internal const int SECPKG_CRED_INBOUND = 0x00000001;
		internal const int SECPKG_CRED_OUTBOUND = 0x00000002;
		internal const int SECPKG_CRED_BOTH = 0x00000003;

		/// <summary>
		/// SECBUFFER_VERSION goes into SecBufferDesc.ulVersion and the other values into
		/// SecBuffer.BufferType. VERSION and EMPTY are both 0, so a zero-initialized descriptor or
		/// buffer already carries them.
		/// </summary>
		internal const int SECBUFFER_VERSION = 0;
		internal const int SECBUFFER_EMPTY = 0;
		internal const int SECBUFFER_DATA = 1;
		internal const int SECBUFFER_TOKEN = 2;
		internal const int SECBUFFER_EXTRA = 5;
		internal const int SECBUFFER_STREAM_TRAILER = 6;
		internal const int SECBUFFER_STREAM_HEADER = 7;
		
		/// <summary>
		/// Passed as the endianness argument; CNTLMAuthManager uses it when it starts an exchange
		/// with InitializeSecurityContext.
		/// </summary>
		internal const int SECURITY_NATIVE_DREP = 0x00000010;

		/// <summary>
		/// Informational statuses, written in decimal. Callers compare them with the int the
		/// wrappers return, as CNTLMAuthManager does with SEC_I_CONTINUE_NEEDED before copying a
		/// token out.
		/// </summary>
		internal const uint SEC_I_CONTINUE_NEEDED = 590610;
		internal const uint SEC_I_INCOMPLETE_CREDENTIALS = 590624;
		internal const uint SEC_I_CONTEXT_EXPIRED = 590615;
		internal const uint SEC_I_RENEGOTIATE = 590625;
		#endregion

		/// <summary>
		/// Library names used as DllImport targets. The SSPI imports below bind to CE_SECUR32_DLL,
		/// SCHANNEL_DLL or SECURITY_DLL.
		/// </summary>
		internal const string CRYPT32_DLL = "crypt32.dll";
		internal const string SCHANNEL_DLL = "schannel.dll";
		internal const string SECURITY_DLL = "security.dll";
		internal const string ADVAPI32_DLL = "advapi32.dll";
		internal const string CE_SECUR32_DLL = "secur32.dll";
		internal const string CE_COREDLL = "coredll.dll";

		#region PInvoke interop methods
		/// <summary>
		/// Each import fixes the native name through EntryPoint, so the managed name can carry a
		/// CE, 9X or NT suffix. The imports are private, so only the dispatching wrappers below
		/// call them. A library is loaded only when one of its imports is first called, so the
		/// libraries for other platforms are not loaded.
		/// </summary>
		[DllImport(CE_SECUR32_DLL, EntryPoint = "FreeCredentialsHandle")]
		private static extern int FreeCredentialsHandleCE(SecHandle handle);
		
		[DllImport(SCHANNEL_DLL, EntryPoint = "FreeCredentialsHandle")]
		private static extern int FreeCredentialsHandle9X(SecHandle handle);
		
		[DllImport(SECURITY_DLL, EntryPoint = "FreeCredentialsHandle")]
		private static extern int FreeCredentialsHandleNT(SecHandle handle);
		
		[DllImport(CE_SECUR32_DLL, EntryPoint = "DeleteSecurityContext")]
		private static extern int DeleteSecurityContextCE(SecHandle context);
		
		[DllImport(SCHANNEL_DLL, EntryPoint = "DeleteSecurityContext")]
		private static extern int DeleteSecurityContext9X(SecHandle context);
		
		[DllImport(SECURITY_DLL, EntryPoint = "DeleteSecurityContext")]
		private static extern int DeleteSecurityContextNT(SecHandle context);
		
		/// <summary>
		/// The SecBufferDesc pointers are raw addresses. Callers must keep the descriptors, and the
		/// memory they point to, pinned until the call returns, as CNTLMAuthManager does with
		/// fixed.
		/// </summary>
		[DllImport(CE_SECUR32_DLL, EntryPoint = "AcceptSecurityContext")]
		private static extern unsafe int AcceptSecurityContextCE(SecHandle credentialHandle, SecHandle context, SecBufferDesc* inputBuffer, uint dwSSPIFlags, uint endianness, SecHandle newContext, SecBufferDesc* outputBuffer, ref uint attributes, ref ulong timestamp);
		
		[DllImport(SCHANNEL_DLL, EntryPoint = "AcceptSecurityContext")]
		private static extern unsafe int AcceptSecurityContext9X(SecHandle credentialHandle, SecHandle context, SecBufferDesc* inputBuffer, uint dwSSPIFlags, uint endianness, SecHandle newContext, SecBufferDesc* outputBuffer, ref uint attributes, ref ulong timestamp);
		
		[DllImport(SECURITY_DLL, EntryPoint = "AcceptSecurityContext")]
		private static extern unsafe int AcceptSecurityContextNT(SecHandle credentialHandle, SecHandle context, SecBufferDesc* inputBuffer, uint dwSSPIFlags, uint endianness, SecHandle newContext, SecBufferDesc* outputBuffer, ref uint attributes, ref ulong timestamp);
		
		/// <summary>
		/// CharSet.Auto marshals the string arguments as Unicode on NT-family systems and as ANSI
		/// on Windows 9x. It also lets the runtime look for the A- or W-suffixed export of the
		/// named function.
		/// </summary>
		[DllImport(CE_SECUR32_DLL, EntryPoint = "AcquireCredentialsHandle", CharSet = CharSet.Auto)]
		private static extern unsafe int AcquireCredentialsHandleCE(string principal, string moduleName, int usage, void* logonID, void* authdata, uint keyCallback, uint keyArgument, SecHandle handle, void* timestamp);
		
		[DllImport(SCHANNEL_DLL, EntryPoint = "AcquireCredentialsHandle", CharSet = CharSet.Auto)]
		private static extern unsafe int AcquireCredentialsHandle9X(string principal, string moduleName, int usage, void* logonID, void* authdata, uint keyCallback, uint keyArgument, SecHandle handle, void* timestamp);
				
		[DllImport(SECURITY_DLL, EntryPoint = "AcquireCredentialsHandle", CharSet = CharSet.Auto)]
		private static extern unsafe int AcquireCredentialsHandleNT(string principal, string moduleName, int usage, void* logonID, void* authdata, uint keyCallback, uint keyArgument, SecHandle handle, void* timestamp);
		
		[DllImport(CE_SECUR32_DLL, EntryPoint = "InitializeSecurityContext", CharSet = CharSet.Auto)]
		private static extern unsafe int InitializeSecurityContextCE(SecHandle credentialHandle, SecHandle context, string targetName, uint requirements, uint reservedI, uint endianness, SecBufferDesc* inputBuffer, uint reservedII, SecHandle newContext, SecBufferDesc* outputBuffer, ref uint attributes, ref ulong timestamp);
		
		[DllImport(SCHANNEL_DLL, EntryPoint = "InitializeSecurityContext", CharSet = CharSet.Auto)]
		private static extern unsafe int InitializeSecurityContext9X(SecHandle credentialHandle, SecHandle context, string targetName, uint requirements, uint reservedI, uint endianness, SecBufferDesc* inputBuffer, uint reservedII, SecHandle newContext, SecBufferDesc* outputBuffer, ref uint attributes, ref ulong timestamp);
		
		[DllImport(SECURITY_DLL, EntryPoint = "InitializeSecurityContext", CharSet = CharSet.Auto)]
		private static extern unsafe int InitializeSecurityContextNT(SecHandle credentialHandle, SecHandle context, string targetName, uint requirements, uint reservedI, uint endianness, SecBufferDesc* inputBuffer, uint reservedII, SecHandle newContext, SecBufferDesc* outputBuffer, ref uint attributes, ref ulong timestamp);
		#endregion

		/// <summary>
		/// Reads Environment.OSVersion.Platform again on every call and returns the chosen import's
		/// status unchanged. Any platform value other than WinCE and Win32Windows falls through to
		/// the security.dll import.
		/// </summary>
		internal static unsafe int AcceptSecurityContext(SecHandle credentialHandle, SecHandle context, SecBufferDesc *inputBuffer, uint dwSSPIFlags, uint endianness, SecHandle newContext, SecBufferDesc *outputBuffer, ref uint attributes, ref ulong timestamp)
		{
			switch(Environment.OSVersion.Platform) {
				case PlatformID.WinCE:
					return CSecurityBase.AcceptSecurityContextCE(credentialHandle, context, inputBuffer, dwSSPIFlags, endianness, newContext, outputBuffer, ref attributes, ref timestamp);
				case PlatformID.Win32Windows:
					return CSecurityBase.AcceptSecurityContext9X(credentialHandle, context, inputBuffer, dwSSPIFlags, endianness, newContext, outputBuffer, ref attributes, ref timestamp);
				default:
					return CSecurityBase.AcceptSecurityContextNT(credentialHandle, context, inputBuffer, dwSSPIFlags, endianness, newContext, outputBuffer, ref attributes, ref timestamp);
			}
		}
		
		/// <summary>
		/// Returns the native status without checking it; CNTLMAuthManager ignores this result when
		/// it releases credentials.
		/// </summary>
		internal static int FreeCredentialsHandle(SecHandle handle)
		{
			switch(Environment.OSVersion.Platform) {
				case PlatformID.WinCE:
					return CSecurityBase.FreeCredentialsHandleCE(handle);
				case PlatformID.Win32Windows:
					return CSecurityBase.FreeCredentialsHandle9X(handle);
				default:
					return CSecurityBase.FreeCredentialsHandleNT(handle);
			}
		}
		
		/// <summary>
		/// Same platform dispatch as FreeCredentialsHandle, used to release a security context
		/// handle.
		/// </summary>
		internal static int DeleteSecurityContext(SecHandle context)
		{
			switch(Environment.OSVersion.Platform) {
				case PlatformID.WinCE:
					return CSecurityBase.DeleteSecurityContextCE(context);
				case PlatformID.Win32Windows:
					return CSecurityBase.DeleteSecurityContext9X(context);
				default:
					return CSecurityBase.DeleteSecurityContextNT(context);
			}
		}
		
		/// <summary>
		/// usage takes one of the SECPKG_CRED_ values. The pointer arguments reach the native call
		/// untouched, so a null pointer stays null.
		/// </summary>
		internal static unsafe int AcquireCredentialsHandle(string principal, string moduleName, int usage, void* logonID, void* authdata, uint keyCallback, uint keyArgument, SecHandle handle, void* timestamp)
		{
			switch(Environment.OSVersion.Platform) {
				case PlatformID.WinCE:
					return CSecurityBase.AcquireCredentialsHandleCE(principal, moduleName, usage, logonID, authdata, keyCallback, keyArgument, handle, timestamp);
				case PlatformID.Win32Windows:
					return CSecurityBase.AcquireCredentialsHandle9X(principal, moduleName, usage, logonID, authdata, keyCallback, keyArgument, handle, timestamp);
				default:
					return CSecurityBase.AcquireCredentialsHandleNT(principal, moduleName, usage, logonID, authdata, keyCallback, keyArgument, handle, timestamp);
			}
		}
		
		/// <summary>
		/// On a first leg the caller passes null for context and a fresh SecHandle as newContext,
		/// which the native call fills. CNTLMAuthManager does this with its securityContext field.
		/// </summary>
		internal static unsafe int InitializeSecurityContext(SecHandle credentialHandle, SecHandle context, string targetName, uint requirements, uint reservedI, uint endianness, SecBufferDesc *inputBuffer, uint reservedII, SecHandle newContext, SecBufferDesc *outputBuffer, ref uint attributes, ref ulong timestamp)
		{
			switch(Environment.OSVersion.Platform) {
				case PlatformID.WinCE:
					return CSecurityBase.InitializeSecurityContextCE(credentialHandle, context, targetName, requirements, reservedI, endianness, inputBuffer, reservedII, newContext, outputBuffer, ref attributes, ref timestamp);
				case PlatformID.Win32Windows:
					return CSecurityBase.InitializeSecurityContext9X(credentialHandle, context, targetName, requirements, reservedI, endianness, inputBuffer, reservedII, newContext, outputBuffer, ref attributes, ref timestamp);
				default:
					return CSecurityBase.InitializeSecurityContextNT(credentialHandle, context, targetName, requirements, reservedI, endianness, inputBuffer, reservedII, newContext, outputBuffer, ref attributes, ref timestamp);
			}
		}		
	}
	#endregion
}

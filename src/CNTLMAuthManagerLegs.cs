using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Private {
	#region CNTLMAuthManager
	public partial class CNTLMAuthManager
	{
		private const int SEC_WINNT_AUTH_IDENTITY_UNICODE = 2;

		/// <summary>
		/// Acquires credentials of the auth package, inbound on the server and outbound on the
		/// client. When a user is given, the identity record and its strings are pinned and handed
		/// in, and usingIdentity is set so that FreeHandles releases them.
		/// </summary>
		unsafe private void AcquireNewCredentials()
		{
			AllocateHandles();

			void* authData = null;
			if (user != null && user.Length > 0) {
				userHandle = GCHandle.Alloc(user, GCHandleType.Pinned);
				domainHandle = GCHandle.Alloc(domain, GCHandleType.Pinned);
				passwordHandle = GCHandle.Alloc(password, GCHandleType.Pinned);

				identity = new SEC_WINNT_AUTH_IDENTITY();
				identity.User = userHandle.AddrOfPinnedObject();
				identity.UserLength = user.Length;
				identity.Domain = domainHandle.AddrOfPinnedObject();
				identity.DomainLength = (domain == null ? 0 : domain.Length);
				identity.Password = passwordHandle.AddrOfPinnedObject();
				identity.PasswordLength = (password == null ? 0 : password.Length);
				identity.Flags = SEC_WINNT_AUTH_IDENTITY_UNICODE;

				identityHandle = GCHandle.Alloc(identity, GCHandleType.Pinned);
				usingIdentity = true;
				authData = (void*)identityHandle.AddrOfPinnedObject();
			}

			int r = CSecurityBase.AcquireCredentialsHandle(null, auth, serverSide ? SECPKG_CRED_INBOUND : SECPKG_CRED_OUTBOUND, null, authData, 0, 0, credentials, null);
			if (r != SEC_E_OK)
				throw new CSystemException(r);
		}

		/// <summary>
		/// Later legs: hands the peer's token to InitializeSecurityContext on the client or to
		/// AcceptSecurityContext on the server. Returns the outgoing token, an empty array when
		/// the exchange is complete with nothing more to send, or null on any error, a refused
		/// logon included.
		/// </summary>
		unsafe private byte[] GetAuthenticationToken(string remoteHost, byte[] inputAuthenticationToken)
		{
			SecBufferDesc inputDesc, outputDesc;
			SecBuffer inputBuffer, outputBuffer;

			uint dwFlags = 0;
			uint contextAttributes = 0;
			ulong timestamp = 0;

			byte[] result = null;

			uint r;

			lock (this) {
				fixed (byte *pInput = inputAuthenticationToken, pResult = buffer) {
					inputBuffer.pvBuffer = pInput;
					inputBuffer.BufferType = SECBUFFER_TOKEN;
					inputBuffer.cbBuffer = inputAuthenticationToken.Length;

					inputDesc.cBuffers = 1;
					inputDesc.pBuffers = &inputBuffer;
					inputDesc.ulVersion = SECBUFFER_VERSION;

					outputBuffer.pvBuffer = pResult;
					outputBuffer.BufferType = SECBUFFER_TOKEN;
					outputBuffer.cbBuffer = buffer.Length;

					outputDesc.cBuffers = 1;
					outputDesc.pBuffers = &outputBuffer;
					outputDesc.ulVersion = SECBUFFER_VERSION;

					// The context is handed in once an earlier leg has made one.
					SecHandle context = (securityContext.dwLower != IntPtr.Zero || securityContext.dwUpper != IntPtr.Zero) ? securityContext : null;

					if (serverSide)
						r = (uint)CSecurityBase.AcceptSecurityContext(credentials, context, &inputDesc, dwFlags, SECURITY_NATIVE_DREP, securityContext, &outputDesc, ref contextAttributes, ref timestamp);
					else
						r = (uint)CSecurityBase.InitializeSecurityContext(credentials, context, remoteHost, dwFlags, 0, SECURITY_NATIVE_DREP, &inputDesc, 0, securityContext, &outputDesc, ref contextAttributes, ref timestamp);

					if (r == SEC_E_OK || r == SEC_I_CONTINUE_NEEDED) {
						result = new byte[outputBuffer.cbBuffer];
						Array.Copy(buffer, 0, result, 0, result.Length);
					}
				}
			}
			return result;
		}
	}
	#endregion
}

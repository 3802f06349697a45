using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using nsoftware.Sys.Internal;

namespace nsoftware.Sys.Internal.Private {	
	#region CNTLMAuthManager	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public partial class CNTLMAuthManager : CSecurityBase
	{
		/// <summary>
		/// Shared 1024-byte output area for InitializeSecurityContext. Tokens are copied out of it
		/// under lock(this) because every call reuses it.
		/// </summary>
		private byte[] buffer = new byte[1024];
		private bool serverSide = false;

		private string auth = null;
		private string user = null;
		private string domain = null;
		private string password = null;
		private bool usingIdentity = false;

		private SEC_WINNT_AUTH_IDENTITY identity = null;

		private SecHandle credentials = null;
		private SecHandle securityContext = null;
		
		private GCHandle userHandle, domainHandle, passwordHandle, identityHandle;
	
		public CNTLMAuthManager(bool serverSide)
		{
			this.serverSide = serverSide;
		}

		override public void Dispose()
		{
			FreeHandles();
			GC.SuppressFinalize(this);
		}
		
		private void AllocateHandles()
		{
			if (credentials != null)
				CSecurityBase.FreeCredentialsHandle(credentials);
				
			credentials = new SecHandle();
			
			if (securityContext != null)
				CSecurityBase.DeleteSecurityContext(securityContext);
			
			securityContext = new SecHandle();
		}
		
		void FreeHandles()
		{
			if (credentials != null) {
				CSecurityBase.FreeCredentialsHandle(credentials);
				credentials = null;
			}
			if (securityContext != null) {
				CSecurityBase.DeleteSecurityContext(securityContext);
				securityContext = null;
			}
			// The four GCHandles are freed only while usingIdentity is set, and the flag is
			// cleared first, so a second FreeHandles call skips them.
			if (usingIdentity) {
				usingIdentity = false;

				userHandle.Free();
				domainHandle.Free();
				passwordHandle.Free();
				identityHandle.Free();
			}
		}
		
		public byte[] GetAuthenticationToken(string auth, string user, string domain, string password, string remoteHost, byte[] inputAuthenticationToken)
		{
			if (user.IndexOf("\\") > 0) {
				domain = user.Substring(0, user.IndexOf("\\"));
				user = user.Substring(user.IndexOf("\\") + 1);
			}
			
			// The split values are compared, so a later call with the same combined name reuses
			// the existing credentials and context instead of reacquiring them.
			if (this.auth != auth || this.user != user || this.domain != domain || this.password != password) {
				FreeHandles();
				
				this.auth = auth;
				this.user = user;
				this.domain = domain;
				this.password = password;
				
				AcquireNewCredentials();
			}
			if (inputAuthenticationToken.Length == 0)
				return GetAuthenticationToken(remoteHost);
				
			return GetAuthenticationToken(remoteHost, inputAuthenticationToken);
		}
		
		unsafe private byte[] GetAuthenticationToken(string remoteHost)
		{
			SecBufferDesc outputDesc;
			SecBuffer outputBuffer;
			
			uint dwFlags = 0;
			uint contextAttributes = 0;
			ulong timestamp = 0;
			
			byte[] result = null;

			int r;

			lock (this) {
				// fixed pins buffer so the pointer stored in outputBuffer stays valid while native
				// code writes the token. cbBuffer goes in as the capacity and comes back as the
				// number of bytes written.
				fixed (byte *pResult = buffer) {
					outputBuffer.pvBuffer = pResult;
					outputBuffer.BufferType = SECBUFFER_TOKEN;
					outputBuffer.cbBuffer = buffer.Length;
							
					outputDesc.cBuffers = 1;
					outputDesc.pBuffers = &outputBuffer;
					outputDesc.ulVersion = SECBUFFER_VERSION;
					
					r = CSecurityBase.InitializeSecurityContext(credentials, null, remoteHost, dwFlags, 0, SECURITY_NATIVE_DREP, null, 0, securityContext, &outputDesc, ref contextAttributes, ref timestamp);
					// Any other status, or an empty token, leaves result null, and the caller
					// receives that null.
					if (r == SEC_I_CONTINUE_NEEDED && outputBuffer.cbBuffer > 0) {						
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

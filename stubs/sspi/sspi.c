/* Stand-in of security.dll (SSPI) for Linux: its functions are not written yet. */

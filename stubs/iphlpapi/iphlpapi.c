/* Stand-in of IPHlpAPI.dll for Linux: its functions are not written yet. */

namespace SeltaNix
{
	/// <summary>
	/// Settings shared by the game client and its server: how long the client waits for an
	/// answer, the largest piece a long message is cut into, and the protocol version (major in
	/// the high 16 bits, minor in the low 16; clients of the same major are served).
	/// </summary>
	public static class SeltaNixConfig
	{
		public const float MAXClientWait = 10f;

		public const int MaxChunkSize = 1024;

		public const uint CurrentVersion = 1u << 16; // 1.0
	}
}

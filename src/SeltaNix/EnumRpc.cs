namespace SeltaNix
{
	/// <summary>
	/// The kinds of message the client sends to the server.
	/// </summary>
	public enum EnumRpc
	{
		ClientChunks
	}
}

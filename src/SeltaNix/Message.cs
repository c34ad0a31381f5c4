namespace SeltaNix
{
	/// <summary>
	/// One network message: a piece of text, and Reserved, which for a chunked message holds the
	/// full length of the text being sent.
	/// </summary>
	public struct Message
	{
		public string message;

		public int Reserved;
	}
}

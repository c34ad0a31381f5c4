/*
 * Static checks for network messages: a size limit on a message's text and a client version gate
 * that compares only the major half of a packed version number.
 */
using UnityEngine;

namespace SeltaNix
{
	public class SeltaNixCheckers
	{
		public SeltaNixCheckers()
		{
		}

		public static bool ValidateMessage(Message mess)
		{
			if (mess.message.Length > SeltaNixConfig.MaxChunkSize)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Upper 16 bits are the major version, lower 16 the minor: 0x00030002 gives 3 and 2.
		/// </summary>
		private static void GetMajorMinorVersion(uint fullVersion, out uint majorVersion, out uint minorVersion)
		{
			majorVersion = (fullVersion & 0xffff0000) >> 16;
			minorVersion = fullVersion & 0xffff;
		}

		public static bool IsClientVersionSupported(uint clientVersion)
		{
			uint clientMajor;
			uint clientMinor;
			SeltaNixCheckers.GetMajorMinorVersion(clientVersion, out clientMajor, out clientMinor);
			uint currentMajor;
			uint currentMinor;
			SeltaNixCheckers.GetMajorMinorVersion(SeltaNixConfig.CurrentVersion, out currentMajor, out currentMinor);
			return clientMajor == currentMajor;
		}
	}
}

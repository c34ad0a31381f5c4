/*
 * Reassembles chunked text per client ID: the first chunk for an ID opens a StringBuilder sized to
 * the full length, later chunks append in arrival order, and GetBufferAndRemove hands back the
 * joined text and forgets the ID.
 */
using System.Collections.Generic;
using System.Text;

namespace SeltaNix
{
	public class SeltaNixChunksHolder
	{
		private Dictionary<int, StringBuilder> buffers;

		public SeltaNixChunksHolder()
		{
			this.buffers = new Dictionary<int, StringBuilder>();
		}

		public void AddChunk(int clientID, string chunk, int fullBufferSize)
		{
			if (!this.buffers.ContainsKey(clientID))
			{
				this.buffers.Add(clientID, new StringBuilder(chunk, fullBufferSize));
			}
			else
			{
				this.buffers[clientID].Append(chunk);
			}
		}

		/// <summary>
		/// Unknown IDs give false and an empty string.
		/// </summary>
		public bool GetBufferAndRemove(int clientID, out string buff)
		{
			StringBuilder stringBuilder = null;
			bool found = this.buffers.TryGetValue(clientID, out stringBuilder);
			if (found)
			{
				buff = stringBuilder.ToString();
				this.RemoveChunk(clientID);
			}
			else
			{
				buff = string.Empty;
			}
			return found;
		}

		public void RemoveChunk(int clientID)
		{
			this.buffers.Remove(clientID);
		}
	}
}

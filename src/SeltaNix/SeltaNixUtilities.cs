/*
 * Network helpers for the SeltaNix layer: building a compact client answer from store JSON,
 * splitting data into size-limited chunks for sending, and switching the process-wide TLS
 * certificate validation callback.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UnityEngine;

namespace SeltaNix
{
	public class SeltaNixUtilities
	{
		public SeltaNixUtilities()
		{
		}

		/// <summary>
		/// Builds the answer by string splitting, not JSON parsing. transactionJSON must split on
		/// ':' into exactly two parts with "TransactionID" in the first, or no ID is added. Braces
		/// in each comma part of StoreAnswerJSON are blanked; parts mentioning status go right
		/// after '{', and the first part containing the ID ends the scan with a transaction_id
		/// field. Example: "TransactionID":"7" with {"status":0,"id":"7"} gives { "status":0,
		/// "transaction_id":"7"}.
		/// </summary>
		public static string PrepareClientAnswer(string transactionJSON, string StoreAnswerJSON)
		{
			StringBuilder stringBuilder = new StringBuilder();
			string transactionId = string.Empty;
			string[] transactionParts = transactionJSON.Split(new char[] { ':' });
			if (transactionParts[0].Contains("\"TransactionID\"") && transactionParts.Length == 2)
			{
				transactionId = transactionParts[1];
			}
			stringBuilder.Append('{');
			string[] answerParts = StoreAnswerJSON.Split(new char[] { ',' });
			for (int i = 0; i < answerParts.Length; i++)
			{
				string part = answerParts[i];
				part = part.Replace('}', ' ');
				part = part.Replace('{', ' ');
				if (part.Contains("status"))
				{
					stringBuilder.Insert(1, part);
				}
				if (transactionId.Length > 0 && part.Contains(transactionId))
				{
					stringBuilder.Append(", \"transaction_id\":");
					stringBuilder.Append(transactionId);
					break;
				}
			}
			stringBuilder.Append('}');
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Sends data in MaxChunkSize slices tagged ClientChunks, with Reserved holding the total
		/// length. Example: 10 characters with a size of 4 go out as 4, 4 and 2; empty data sends
		/// nothing and returns true, and the first failed send returns false.
		/// </summary>
		public static bool SendChunks(string data, int channelID, SeltaNixUtilities.SendToNetworkDelegate sendMethod)
		{
			int length = data.Length;
			Message message = new Message();
			message.message = string.Empty;
			message.Reserved = length;
			int chunkLength = 0;
			int chunkIndex = 0;
			while ((chunkLength = length - chunkIndex * SeltaNixConfig.MaxChunkSize) > 0)
			{
				chunkLength = Math.Min(SeltaNixConfig.MaxChunkSize, chunkLength);
				message.message = data.Substring(chunkIndex * SeltaNixConfig.MaxChunkSize, chunkLength);
				if (!sendMethod(EnumRpc.ClientChunks, ref message, channelID))
				{
					return false;
				}
				chunkIndex++;
			}
			return true;
		}

		public static void AcceptNetworkCertificate()
		{
			// Installs the check below for every request in the process.
			ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(SeltaNixUtilities.RemoteCertificateValidationCallback);
		}

		public static void AcceptAllNetworkCertificate()
		{
			// Clears the process-wide callback, so default validation applies; same effect as
			// ResetNetworkCerticate.
			ServicePointManager.ServerCertificateValidationCallback = null;
		}

		public static void ResetNetworkCerticate()
		{
			ServicePointManager.ServerCertificateValidationCallback = null;
		}

		/// <summary>
		/// Rejects name mismatches and missing certificates outright. For other policy errors, each
		/// chain status other than RevocationStatusUnknown triggers a rebuild with online
		/// revocation checks over the whole chain and unknown-revocation results ignored; any
		/// failed rebuild rejects, so only-unknown-revocation chains are accepted.
		/// </summary>
		private static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			bool isValid = true;
			if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != SslPolicyErrors.None)
			{
				return false;
			}
			if (sslPolicyErrors != SslPolicyErrors.None)
			{
				for (int i = 0; i < chain.ChainStatus.Length; i++)
				{
					if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown)
					{
						chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
						chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
						chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
						chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown | X509VerificationFlags.IgnoreEndRevocationUnknown | X509VerificationFlags.IgnoreCtlSignerRevocationUnknown | X509VerificationFlags.IgnoreRootRevocationUnknown;
						bool chainBuilt = chain.Build((X509Certificate2)certificate);
						if (!chainBuilt)
						{
							isValid = false;
						}
					}
				}
			}
			return isValid;
		}

		public delegate bool SendToNetworkDelegate(EnumRpc messageType, ref Message msg, int channelID);
	}
}

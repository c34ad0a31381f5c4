/*
 * Sends plain-text email over SMTP from one configured sender account, reporting success as a
 * bool.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace SeltaNix
{
	public class SeltaNixEmailSender
	{
		/// <summary>
		/// One MailMessage is reused by every call; To is cleared each time so recipients don't
		/// accumulate.
		/// </summary>
		private static MailMessage mail;

		private static string smtpServer;

		/// <summary>
		/// senderEmail and senderPassword must be set before SendEmail; a null sender makes the
		/// From assignment throw, which is reported as false.
		/// </summary>
		public static string senderEmail;

		public static string senderPassword;

		static SeltaNixEmailSender()
		{
			SeltaNixEmailSender.mail = new MailMessage();
			// The server host comes from the SELTANIX_SMTP_SERVER environment variable, with a
			// fixed local fallback.
			SeltaNixEmailSender.smtpServer = Environment.GetEnvironmentVariable("SELTANIX_SMTP_SERVER") ?? "127.0.0.1";
		}

		public SeltaNixEmailSender()
		{
		}

		public static bool SendEmail(string receiver, string subject, string body)
		{
			bool sent;
			try
			{
				SeltaNixEmailSender.mail.From = new MailAddress(SeltaNixEmailSender.senderEmail);
				SeltaNixEmailSender.mail.To.Clear();
				SeltaNixEmailSender.mail.To.Add(receiver);
				SeltaNixEmailSender.mail.Subject = subject;
				SeltaNixEmailSender.mail.Body = body;
				using SmtpClient smtpClient = new SmtpClient(SeltaNixEmailSender.smtpServer)
				{
					Port = 587,
					Credentials = new NetworkCredential(SeltaNixEmailSender.senderEmail, SeltaNixEmailSender.senderPassword),
					EnableSsl = true
				};
				// Replaces the process-wide validation callback with one that accepts only
				// certificates with no policy errors, overriding whatever SeltaNixUtilities
				// installed.
				ServicePointManager.ServerCertificateValidationCallback = (object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
				smtpClient.Send(SeltaNixEmailSender.mail);
				sent = true;
			}
			catch (Exception)
			{
				// Any failure, including connection or authentication errors, returns false
				// without details.
				sent = false;
			}
			return sent;
		}
	}
}

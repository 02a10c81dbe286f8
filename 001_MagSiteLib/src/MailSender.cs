/*
 * Sends a plain mail with attachments through the given SMTP host, and silently does nothing when
 * the recipient, sender or host is disabled.
 */
using System;
using System.Web.Mail;
using NestedHtmlWriter;

namespace MagSiteLib {
	public class MailSender {
		/// <summary>
		/// Null, blank, "*" and "nobody@nowhere" all count as disabled, after trimming.
		/// </summary>
		private static bool isDisable(string s) {
			if (s == null) { return true; }
			if (s.Trim() == "") { return true; }
			// 上位層で無効でも、防衛的に実装しておく
			if (s.Trim() == "*") { return true; }
			if (s.Trim() == "nobody@nowhere") { return true; }
			return false;
		}
		public static void Send(string sendto, string sendfrom, string subject, string body, string smtpServerHostName, string[] attachFileNames) {
			if (isDisable(sendto)) { return; }
			if (isDisable(sendfrom)) { return; }
			if (isDisable(smtpServerHostName)) { return; }
			MailMessage msg = new MailMessage();
			msg.From = sendfrom;
			msg.To = sendto;
			msg.Subject = subject;
			msg.Body = body;
			// attachFileNames must not be null; pass an empty array for no attachments.
			foreach (string attachFileName in attachFileNames) {
				msg.Attachments.Add(new MailAttachment(attachFileName));
			}
			// SmtpServer is a static setting shared by every sender in the process.
			SmtpMail.SmtpServer = smtpServerHostName;
			SmtpMail.Send(msg);
		}
	}
}

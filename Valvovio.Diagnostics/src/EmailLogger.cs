/*
 * Sends each accepted log entry as one plain email through an SMTP server, addressed to every
 * configured recipient. Entries are filtered by a level mask that starts as Any, and subclasses
 * can reshape the body by overriding CreateMessageBody.
 */
using System;
using System.Net.Mail;

namespace Valvovio.Diagnostics {
	public class EmailLogger : ILogger {
		string _sender;
		string _subject;
		string _server;
		string[] _recipients;
		LogLevels _logLevel;

		public EmailLogger(string sender, string subject, string server, params string[] recipients) {
			if(string.IsNullOrEmpty(sender)) {
				throw new ArgumentNullException("sender");
			}
			if(string.IsNullOrEmpty(subject)) {
				throw new ArgumentNullException("subject");
			}
			if(string.IsNullOrEmpty(server)) {
				throw new ArgumentNullException("server");
			}
			if(recipients == null) {
				throw new ArgumentNullException("recipients");
			}
			_sender = sender;
			_subject = subject;
			_server = server;
			_recipients = recipients;
			_logLevel = LogLevels.Any;
		}

		public LogLevels LogLevels {
			get {
				return _logLevel;
			}
			set {
				_logLevel = value;
			}
		}

		public void WriteEntry(string message, LogLevels level) {
			if(string.IsNullOrEmpty(message)) {
				throw new ArgumentNullException("message");
			}
			// An empty recipient list drops every entry without error; the message check above
			// still runs first.
			if(_recipients.Length < 1) {
				return;
			}
			// An entry passes only if all its bits are in the mask: with the default Any (0x1F),
			// Warning (0x04) passes, but Debug (0x20) gives 0 and is dropped.
			if((_logLevel & level) == level) {
				// A new client and message are built for each entry and disposed once Send
				// returns.
				using(SmtpClient client = new SmtpClient())
				using(MailMessage mailMessage = new MailMessage()) {
					mailMessage.From = new MailAddress(_sender);
					mailMessage.Subject = _subject;
					foreach(string recipient in _recipients) {
						mailMessage.To.Add(new MailAddress(recipient));
					}
					mailMessage.Body = CreateMessageBody(message, level);

					client.Host = _server;
					client.DeliveryMethod = SmtpDeliveryMethod.Network;

					client.Send(mailMessage);
				}
			}
		}

		protected virtual string CreateMessageBody(string message, LogLevels level) {
			return message;
		}
	}
}

/*
 * Sends feedback mail to a small SMTP listener run by the test on the host and port from its
 * configuration, then checks the recipient, subject, HTML content type and body in what the
 * listener received. A second test checks that SendEmail reports failure when nothing answers.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Obvivel.Gui.Utilities;
using Xunit;

namespace Obvivel.Tests.Gui
{
	/// <summary>
	/// The feedback mail goes to an SMTP listener of the test's own, at the host and port that the
	/// test's App.config names (this machine).
	/// </summary>
	public class FeedbackMailTests
	{
		private static int Port => int.Parse(ConfigurationManager.AppSettings["FeedbackSmtpPort"]);

		/// <summary>
		/// Answers one SMTP session and returns what the client sent.
		/// </summary>
		private static async Task<string> ReceiveOneMail(TcpListener listener)
		{
			// The session: greets with 220, answers every command with 250, except DATA (354, then
			// message lines up to a lone ".", then 250) and QUIT (221, then stops). The returned
			// text holds the commands and message lines, without the final ".".
			using (var client = await listener.AcceptTcpClientAsync())
			using (var stream = client.GetStream())
			using (var reader = new StreamReader(stream, Encoding.ASCII))
			using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
			{
				var received = new StringBuilder();
				await writer.WriteLineAsync("220 test");
				string line;
				while ((line = await reader.ReadLineAsync()) != null)
				{
					received.AppendLine(line);
					if (line.StartsWith("DATA"))
					{
						await writer.WriteLineAsync("354 go on");
						// A null line means the client closed the connection mid-message.
						while ((line = await reader.ReadLineAsync()) != "." && line != null)
							received.AppendLine(line);
						await writer.WriteLineAsync("250 queued");
					}
					else if (line.StartsWith("QUIT"))
					{
						await writer.WriteLineAsync("221 bye");
						break;
					}
					else
						await writer.WriteLineAsync("250 ok");
				}
				return received.ToString();
			}
		}

		[Fact]
		public async Task TheFeedbackIsMailedAsHtml()
		{
			var listener = new TcpListener(IPAddress.Parse(ConfigurationManager.AppSettings["FeedbackSmtpHost"]), Port);
			listener.Start();
			try
			{
				// Started before sending, so the listener is already accepting when SendEmail
				// connects.
				var mail = ReceiveOneMail(listener);

				Assert.True(EmailHelper.SendEmail("<p>Feedback details: </p>", "New feedback from BimEdge"));

				// The 20 second delay turns a mail that never arrives into a failed assert instead
				// of a hang.
				Assert.Same(mail, await Task.WhenAny(mail, Task.Delay(TimeSpan.FromSeconds(20))));
				var received = await mail;
				Assert.Contains("RCPT TO:<feedback@localhost>", received);
				Assert.Contains("Subject: New feedback from BimEdge", received);
				Assert.Contains("text/html", received);
				Assert.Contains("Feedback details:", received);
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void WithoutAServerTheMailReportsFailure()
		{
			// With no listener on the configured port, SendEmail returns false rather than
			// throwing.
			Assert.False(EmailHelper.SendEmail("<p>x</p>", "New feedback from BimEdge"));
		}
	}
}

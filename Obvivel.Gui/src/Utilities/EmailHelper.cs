using System;
using System.Configuration;
using System.Net;
using System.Net.Mail;

namespace Obvivel.Gui.Utilities
{
    /// <summary>
    /// Sends mail through the SMTP server named in the application settings (FeedbackSmtp*,
    /// FeedbackFrom, FeedbackTo).
    /// </summary>
    public static class EmailHelper
    {
        /// <summary>
        /// Sends an HTML mail; false when it could not be sent.
        /// </summary>
        public static bool SendEmail(string htmlBody, string subject)
        {
            var settings = ConfigurationManager.AppSettings;
            try
            {
                using (var client = new SmtpClient(settings["FeedbackSmtpHost"], int.Parse(settings["FeedbackSmtpPort"])))
                using (var message = new MailMessage(settings["FeedbackFrom"], settings["FeedbackTo"], subject, htmlBody) { IsBodyHtml = true })
                {
                    client.EnableSsl = bool.Parse(settings["FeedbackSmtpEnableSsl"]);
                    if (!string.IsNullOrEmpty(settings["FeedbackSmtpUser"]))
                    {
                        client.Credentials = new NetworkCredential(settings["FeedbackSmtpUser"], settings["FeedbackSmtpPassword"]);
                    }
                    client.Send(message);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }
    }
}

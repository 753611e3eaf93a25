/*
 * Sends one HTML mail over SMTP, authenticating as the sender address with the given password.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Mail;

namespace Velveria.Framework.Util
{
    public class MailLib
    {
        /// <summary>
        /// HTML 메일 발송 (서버, 포트, SSL은 Web.config appSettings의 SmtpHost, SmtpPort, SmtpEnableSsl)
        /// </summary>
        public void sendGoogleSmtp(string to, string from, string password, string subject, string body)
        {
            // Convert turns a missing SmtpPort into 0, and malformed text throws a
            // FormatException.
            using (MailMessage message = new MailMessage(from, to, subject, body) { IsBodyHtml = true })
            using (SmtpClient client = new SmtpClient(ConfigurationManager.AppSettings["SmtpHost"], Convert.ToInt32(ConfigurationManager.AppSettings["SmtpPort"])))
            {
                // A missing SmtpEnableSsl reads as false.
                client.EnableSsl = Convert.ToBoolean(ConfigurationManager.AppSettings["SmtpEnableSsl"]);
                client.Credentials = new NetworkCredential(from, password);
                client.Send(message);
            }
        }
    }
}

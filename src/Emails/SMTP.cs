/*
 * Builds an HTML MailMessage from a queue item, with To, Cc and Bcc from comma-separated lists and
 * attachments loaded into memory. It sends the message through SmtpClient using the account's
 * host, port, SSL flag and optional credentials. Any exception is turned into the returned text
 * instead of being thrown.
 */
using System.Net;
using System.Net.Mail;
using Microsoft.Extensions.Configuration;
using Violet.Communication.Models.Configuration;
using Violet.Communication.Models.Queue;

namespace Violet.Communication.Emails
{
    /// <summary>
    /// Sends mail through an SMTP server.
    /// </summary>
    public class SMTP
    {
        readonly SMTPDetails sMTPDetails;

        public SMTP(SMTPDetails sMTPDetails, IConfiguration configuration)
        {
            this.sMTPDetails = sMTPDetails;
        }

        /// <summary>
        /// Returns "Mail sent successfully." or, as the caller logs it, the reason the mail was not sent.
        /// </summary>
        public string Send(QueueItem item)
        {
            try
            {
                using MailMessage message = new MailMessage { From = new MailAddress(item.From), Subject = item.Subject, Body = item.Body, IsBodyHtml = true };
                // Pairs each address collection with its comma-separated source list, so one loop
                // fills To, Cc and Bcc.
                foreach ((MailAddressCollection addresses, string list) in new[] { (message.To, item.To), (message.CC, item.CC), (message.Bcc, item.BCC) })
                {
                    foreach (string address in EmailHelper.Split(list))
                    {
                        // An address that cannot be parsed throws here and is caught below, so the
                        // whole message is not sent.
                        addresses.Add(address);
                    }
                }
                foreach (string attachment in EmailHelper.Split(item.Attachment))
                {
                    // Each attachment stream belongs to the message and is disposed with it at the
                    // end of the using scope.
                    message.Attachments.Add(new Attachment(new MemoryStream(EmailHelper.ReadFile(attachment)), EmailHelper.FileName(attachment)));
                }
                using SmtpClient client = new SmtpClient(sMTPDetails.Host, sMTPDetails.Port) { EnableSsl = sMTPDetails.EnableSSL };
                // Without a user name, no credentials are set.
                if (!string.IsNullOrWhiteSpace(sMTPDetails.UserName))
                {
                    client.Credentials = new NetworkCredential(sMTPDetails.UserName, sMTPDetails.Password);
                }
                client.Send(message);
                return "Mail sent successfully.";
            }
            catch (Exception ex)
            {
                // The inner message is added when there is one, as "outer inner", and is often the
                // more specific reason.
                return ex.InnerException == null ? ex.Message : ex.Message + " " + ex.InnerException.Message;
            }
        }
    }
}

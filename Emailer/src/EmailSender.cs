/*
 * Builds an HTML message from the stored sender address and the given recipient, subject and body,
 * adds an optional CC list, BCC and file attachment, then sends it synchronously through the
 * injected SMTP client; the interface method passes nulls for all extras.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace Emailer
{
    public class EmailSender : IEmailSender
    {
        private System.Net.Mail.SmtpClient _smtpClient { get; set; }
        private string _emailFrom { get; set; }

        public EmailSender(System.Net.Mail.SmtpClient smtpClient, string emailFrom)
        {
            _smtpClient = smtpClient;
            _emailFrom = emailFrom;
        }

        public void SendEmail(string emailTo, string subject, string message, List<string> cc, string bcc, string attachment)
        {
            // Disposing the message also disposes its attachments.
            using (MailMessage mail = new MailMessage(_emailFrom, emailTo, subject, message))
            {
                mail.IsBodyHtml = true;

                if (cc != null)
                {
                    foreach (var c in cc)
                    {
                        // Null lists and blank entries are skipped; other entries are trimmed
                        // before parsing.
                        if (!String.IsNullOrWhiteSpace(c))
                        {
                            mail.CC.Add(new MailAddress(c.Trim()));
                        }
                    }
                }
                if (!String.IsNullOrWhiteSpace(bcc))
                {
                    mail.Bcc.Add(new MailAddress(bcc.Trim()));
                }
                if (!String.IsNullOrWhiteSpace(attachment))
                {
                    // The string is treated as a file path.
                    mail.Attachments.Add(new Attachment(attachment));
                }

                _smtpClient.Send(mail);
            }
        }

        public void SendEmailAsync(string emailTo, string subject, string message)
        {
            // The nulls take every skip branch, so only the primary recipient is addressed.
            SendEmail(emailTo, subject, message, null, null, null);
        }
    }
}

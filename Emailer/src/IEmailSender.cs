/*
 * Declares the single send operation that EmailSender exposes to callers.
 */
namespace Emailer
{
    public interface IEmailSender
    {
        void SendEmailAsync(string emailTo, string subject, string message);
    }
}

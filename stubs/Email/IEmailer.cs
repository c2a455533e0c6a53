// Stand-in for the maker's shared library TORRADOR.Library, which can't be had: the members the task
// handler calls, written from its callers.
namespace TORRADOR.Library.Email
{
    /// <summary>
    /// The email templates an IEmailer can give.
    /// </summary>
    public enum EmailTemplates
    {
        /// <summary>
        /// Takes the user name as {0} and the reminder's description as {1}.
        /// </summary>
        ReminderEmail
    }

    public interface IEmailer
    {
        string GetTemplate(EmailTemplates template);

        void SendMail(string to, string subject, string body);
    }
}

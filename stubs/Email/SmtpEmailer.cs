// Stand-in for the maker's shared library TORRADOR.Library, which can't be had: an IEmailer that
// sends through System.Net.Mail to the SMTP server that the Windsor configuration names.
using System.IO;
using System.Net.Mail;

namespace TORRADOR.Library.Email.Concrete
{
    public class SmtpEmailer : IEmailer
    {
        #region Vars
        private readonly string m_host;
        private readonly int    m_port;
        private readonly string m_sender;
        #endregion

        public SmtpEmailer(string host, int port, string sender)
        {
            m_host   = host;
            m_port   = port;
            m_sender = sender;
        }

        /// <summary>
        /// Reads the template from Etc/&lt;template&gt;.txt beside the program.
        /// </summary>
        public string GetTemplate(EmailTemplates template)
        {
            string folder = Path.GetDirectoryName(typeof(SmtpEmailer).Assembly.Location);
            return File.ReadAllText(Path.Combine(Path.Combine(folder, "Etc"), template + ".txt"));
        }

        public void SendMail(string to, string subject, string body)
        {
            using (var client = new SmtpClient(m_host, m_port))
                client.Send(m_sender, to, subject, body);
        }
    }
}

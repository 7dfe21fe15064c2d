using System;
using System.Net;
using System.Net.Mail;
using MjLib;

namespace MjWpfForms.Email
{
    /// <summary>The outgoing mail server settings, kept in the IConfigManager the mail windows are handed (the password
    /// encrypted under the key they are handed), and the sending of one mail.</summary>
    public class MailSender
    {
        readonly IConfigManager m_cfg;
        readonly string m_key;

        public MailSender(IConfigManager cfg, string cryptKey)
        {
            m_cfg = cfg;
            m_key = cryptKey;
            Host = cfg.GetValue("SMTP_HOST", "");
            int port;
            Port = int.TryParse(cfg.GetValue("SMTP_PORT", "25"), out port) ? port : 25;
            Ssl = cfg.GetValue("SMTP_SSL", bool.FalseString) == bool.TrueString;
            User = cfg.GetValue("SMTP_USER", "");
            Password = Crypto.DecryptAES128(cfg.GetValue("SMTP_PASSWD", ""), cryptKey);
            SenderAddress = cfg.GetValue("SENDER_EMAIL", "");
        }

        public string Host, User, Password, SenderAddress;
        public int Port;
        public bool Ssl;

        public void Save()
        {
            m_cfg.SetValue("SMTP_HOST", Host);
            m_cfg.SetValue("SMTP_PORT", Port.ToString());
            m_cfg.SetValue("SMTP_SSL", Ssl.ToString());
            m_cfg.SetValue("SMTP_USER", User);
            m_cfg.SetValue("SMTP_PASSWD", Crypto.EncryptAES128(Password, m_key));
            m_cfg.SetValue("SENDER_EMAIL", SenderAddress);
        }

        /// <summary>Sends one mail, with the file attached when there is one; throws what the server answers.</summary>
        public void Send(string senderName, string to, string subject, string body, string attachFile)
        {
            using (var msg = new MailMessage(new MailAddress(SenderAddress, senderName), new MailAddress(to)) { Subject = subject, Body = body })
            using (var smtp = new SmtpClient(Host, Port) { EnableSsl = Ssl })
            {
                if (!string.IsNullOrEmpty(User)) smtp.Credentials = new NetworkCredential(User, Password);
                if (!string.IsNullOrEmpty(attachFile)) msg.Attachments.Add(new Attachment(attachFile));
                smtp.Send(msg);
            }
        }
    }
}

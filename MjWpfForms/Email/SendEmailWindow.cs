using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MjLib;

namespace MjWpfForms.Email
{
    /// <summary>Sends a file by e-mail: the server settings (kept for the next time), the receiver, subject and text.
    /// DialogResult is true once the mail is sent.</summary>
    public class SendEmailWindow : Window
    {
        static readonly string[] Subjects = { "거래명세표" };

        readonly MailSender m_sender;
        readonly string m_senderName;
        readonly string[] m_names, m_files;
        readonly TextBox m_host = new TextBox(), m_port = new TextBox(), m_user = new TextBox(), m_from = new TextBox(), m_to = new TextBox(), m_subject = new TextBox();
        readonly TextBox m_body = new TextBox { AcceptsReturn = true, Height = 120, TextWrapping = TextWrapping.Wrap, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        readonly PasswordBox m_password = new PasswordBox();
        readonly CheckBox m_ssl = new CheckBox { Content = "SSL" };

        /// <summary><paramref name="subjectKind"/> 0 names the file a transaction statement in the subject; otherwise the file name is used.</summary>
        public SendEmailWindow(IConfigManager cfg, string senderName, string receiverName, string receiverAddress, string attachFile, string cryptKey, int subjectKind = -1)
            : this(cfg, senderName, new[] { receiverName }, new[] { receiverAddress }, new[] { attachFile }, cryptKey)
        {
            // Runs after the shared constructor and replaces its "자료" subject. Only subjectKind 0
            // is in Subjects; any other value uses the file name.
            m_subject.Text = "[" + senderName + "] " + (subjectKind >= 0 && subjectKind < Subjects.Length ? Subjects[subjectKind] : Path.GetFileName(attachFile));
        }

        /// <summary>One mail for each receiver, each with its own file.</summary>
        protected SendEmailWindow(IConfigManager cfg, string senderName, string[] receiverNames, string[] receiverAddresses, string[] attachFiles, string cryptKey)
        {
            m_sender = new MailSender(cfg, cryptKey);
            m_senderName = senderName;
            m_names = receiverNames;
            m_files = attachFiles;
            Dialogs.Setup(this, "메일 보내기");
            m_host.Text = m_sender.Host;
            m_port.Text = m_sender.Port.ToString();
            m_ssl.IsChecked = m_sender.Ssl;
            m_user.Text = m_sender.User;
            m_password.Password = m_sender.Password;
            m_from.Text = m_sender.SenderAddress;
            m_to.Text = string.Join("; ", receiverAddresses);
            // With several receivers, each mail goes to the address at its position, so editing
            // the list is blocked.
            m_to.IsReadOnly = receiverAddresses.Length > 1;
            m_subject.Text = "[" + senderName + "] 자료";
            var grid = new Grid { Margin = new Thickness(12), Width = 420 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            Row(grid, "메일서버", m_host); Row(grid, "포트", m_port); Row(grid, "", m_ssl); Row(grid, "계정", m_user); Row(grid, "비밀번호", m_password);
            Row(grid, "보내는 주소", m_from); Row(grid, "받는 주소", m_to); Row(grid, "제목", m_subject); Row(grid, "내용", m_body);
            Row(grid, "첨부", new TextBlock { Text = string.Join(", ", attachFiles.Select(Path.GetFileName)), TextWrapping = TextWrapping.Wrap });
            Row(grid, "", Dialogs.OkCancel(this, "보내기", Send));
            Content = grid;
        }

        /// <summary>
        /// Adds one auto-height row with the label in column 0 and the input in column 1. Any
        /// margin the input had is replaced.
        /// </summary>
        static void Row(Grid grid, string label, UIElement input)
        {
            int r = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var l = new TextBlock { Text = label, Margin = new Thickness(0, 4, 8, 4), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetRow(l, r);
            Grid.SetRow(input, r);
            Grid.SetColumn(input, 1);
            if (input is FrameworkElement fe) fe.Margin = new Thickness(0, 2, 0, 2);
            grid.Children.Add(l);
            grid.Children.Add(input);
        }

        bool Send()
        {
            int port;
            m_sender.Host = m_host.Text.Trim();
            // A port that is not a number falls back to 25.
            m_sender.Port = int.TryParse(m_port.Text, out port) ? port : 25;
            m_sender.Ssl = m_ssl.IsChecked == true;
            m_sender.User = m_user.Text.Trim();
            m_sender.Password = m_password.Password;
            m_sender.SenderAddress = m_from.Text.Trim();
            // "a; b" gives "a" and "b"; an empty field gives one empty address.
            var to = m_to.Text.Split(';').Select(a => a.Trim()).ToArray();
            try
            {
                // Settings are saved before sending, so they are kept even when sending fails.
                m_sender.Save();
                // Files pair with addresses by position, and the last address takes any extra
                // files: 3 files and 2 addresses send the third file to the second address. With
                // several files each subject names its receiver, so receiverNames must be at least
                // as long as attachFiles.
                for (int i = 0; i < m_files.Length; i++)
                    m_sender.Send(m_senderName, to[Math.Min(i, to.Length - 1)], m_files.Length > 1 ? "[" + m_senderName + "] " + m_names[i] : m_subject.Text, m_body.Text, m_files[i]);
                MsgBox.ShowInformation(this, "메일을 보냈습니다.");
                return true;
            }
            catch (Exception ex)
            {
                MsgBox.ShowInformation(this, "메일을 보내지 못했습니다.\n\n" + ex.Message);
                return false;
            }
        }
    }

    /// <summary>Sends each receiver his own file.</summary>
    public class SendMultiEmailWindow : SendEmailWindow
    {
        public SendMultiEmailWindow(IConfigManager cfg, string senderName, string[] receiverNames, string[] receiverAddresses, string[] attachFiles, string cryptKey)
            : base(cfg, senderName, receiverNames, receiverAddresses, attachFiles, cryptKey) { }
    }
}

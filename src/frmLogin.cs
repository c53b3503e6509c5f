/*
 * A sign-in dialog whose OK click stores a NetworkCredential built from the two boxes in
 * VEXDownloader.Credentials, for later downloads to use. Cancel leaves any stored credentials
 * unchanged. When the form is shown with ShowDialog, either button closes it and sets its
 * DialogResult.
 */
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace winVEXOSUtil
{
    /// <summary>
    /// Asks for the user name and password of the private beta sign-in. OK hands them to VEXDownloader.
    /// </summary>
    public class frmLogin : Form
    {
        private readonly TextBox txtUserName = new TextBox { Location = new Point(90, 12), Width = 180 };
        private readonly TextBox txtPassword = new TextBox { Location = new Point(90, 40), Width = 180, UseSystemPasswordChar = true };

        public frmLogin()
        {
            Button cmdOK = new Button { Text = "OK", Location = new Point(114, 72), DialogResult = DialogResult.OK };
            Button cmdCancel = new Button { Text = "Cancel", Location = new Point(195, 72), DialogResult = DialogResult.Cancel };
            // Enter runs this too, through AcceptButton. Empty boxes still give a credential of
            // empty strings, which replaces any earlier one.
            cmdOK.Click += delegate { VEXDownloader.Credentials = new NetworkCredential(txtUserName.Text, txtPassword.Text); };
            Text = "Sign in";
            ClientSize = new Size(282, 107);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
            Controls.AddRange(new Control[]
            {
                new Label { Text = "User name", Location = new Point(12, 15), AutoSize = true }, txtUserName,
                new Label { Text = "Password", Location = new Point(12, 43), AutoSize = true }, txtPassword, cmdOK, cmdCancel
            });
        }
    }
}

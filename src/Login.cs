/*
 * A sign-in window. The constructor asks the server whether a stored token is still valid, stores
 * the answer in the static IsLogin, and blocks until the call returns. The login button checks
 * that both fields are filled, then posts the trimmed user name and the password as a form. A
 * result of 1 sets IsLogin, opens a CloudService window and hides this one; 0 reports wrong
 * credentials; any other value reports a connection failure. The button is disabled during the
 * request and enabled again afterwards.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using SybeFen.Functions;

namespace SybeFen
{
    /// <summary>
    /// Sign-in window. The constructor checks a saved token, so Program can read IsLogin right
    /// after creating it.
    /// </summary>
    public class Login : Form
    {
        /// <summary>
        /// Static, so every Login instance shares it; both the constructor's token check and a
        /// successful sign-in set it.
        /// </summary>
        public static bool IsLogin;

        private TextBox txtUserName;
        private TextBox txtPassword;
        private Label label1;
        private Label label2;
        private Button btnLogin;
        private readonly ServerClient _client = new ServerClient();
        private readonly NameValueCollection _params = new NameValueCollection();
        private IContainer components = null;

        public Login()
        {
            InitializeComponent();

            // The check runs on a pool thread: awaiting it on the UI thread from a constructor
            // would deadlock.
            IsLogin = Task.Run(() => _client.TokenControl()).Result;
        }

        private async void btnLogin_Click(object sender, EventArgs e)
        {
            // The user name must contain non-space text, but any non-empty password passes, even
            // one made of spaces. Only the user name is trimmed before sending.
            if (string.IsNullOrWhiteSpace(txtUserName.Text) || string.IsNullOrEmpty(txtPassword.Text))
            {
                MessageBox.Show("Kullanıcı adı ve şifre boş bırakılamaz!", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            btnLogin.Enabled = false;
            _params.Clear();
            _params.Add("userName", txtUserName.Text.Trim());
            _params.Add("password", txtPassword.Text);

            switch (await _client.Login("Login", _params.ToFormUrlEncodedContent()))
            {
                case 1:
                    IsLogin = true;
                    new CloudService().Show();
                    Hide();
                    break;
                case 0:
                    MessageBox.Show("Kullanıcı adı veya şifre hatalı!", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                default:
                    MessageBox.Show("Sunucuya bağlanılamadı! Lütfen bağlantınızı kontrol ediniz.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }

            // Re-enabled after all three outcomes, including a successful sign-in that has already
            // hidden this form.
            btnLogin.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.txtUserName = new TextBox();
            this.label2 = new Label();
            this.txtPassword = new TextBox();
            this.btnLogin = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(40, 29);
            this.label1.Name = "label1";
            this.label1.Text = "Kullanıcı Adı";
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new Point(40, 49);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new Size(299, 22);
            this.txtUserName.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(40, 84);
            this.label2.Name = "label2";
            this.label2.Text = "Şifre";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(40, 104);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(299, 22);
            this.txtPassword.TabIndex = 1;
            // 
            // btnLogin
            // 
            this.btnLogin.Location = new Point(118, 148);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new Size(131, 30);
            this.btnLogin.TabIndex = 2;
            this.btnLogin.Text = "Giriş Yap";
            this.btnLogin.UseVisualStyleBackColor = true;
            this.btnLogin.Click += new EventHandler(this.btnLogin_Click);
            // 
            // Login
            // 
            this.AcceptButton = this.btnLogin;
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(380, 200);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Login";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SybeFen Giriş";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

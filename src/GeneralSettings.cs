/*
 * A fixed dialog for two user settings. On Load it requests GetUserSettings and fills the text box
 * and check box from the returned data. Browse opens a folder picker that starts at the current
 * text. Save disables its button and posts both values to UserSettingsSave as a form; it closes on
 * success, and otherwise shows a warning and re-enables the button. InitializeComponent builds the
 * layout in code and wires the three event handlers.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SybeFen.Functions;

namespace SybeFen
{
    /// <summary>
    /// Edits the user's download folder and notification setting and sends them to the server.
    /// </summary>
    public class GeneralSettings : Form
    {
        private Label label1;
        private TextBox txtDownloadPath;
        private Button btnBrowse;
        private CheckBox chkNotify;
        private Button btnSave;
        private FolderBrowserDialog selectFolder;
        private readonly ServerClient _client = new ServerClient();
        private readonly NameValueCollection _params = new NameValueCollection();
        private IContainer components = null;

        public GeneralSettings()
        {
            InitializeComponent();
        }

        private async void GeneralSettings_Load(object sender, EventArgs e)
        {
            await _client.ServerReq("GetUserSettings", onData: o =>
            {
                // Reads data.DefaultDownloadPath and data.IsNotify from the dynamic response; a
                // missing or differently typed field makes the cast throw at run time.
                txtDownloadPath.Text = (string)o.data.DefaultDownloadPath;
                chkNotify.Checked = (bool)o.data.IsNotify;
            });
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            selectFolder.SelectedPath = txtDownloadPath.Text;
            if (selectFolder.ShowDialog() == DialogResult.OK)
                txtDownloadPath.Text = selectFolder.SelectedPath;
        }

        private async void btnSave_Click(object sender, EventArgs e)
        {
            // The button stays disabled while the request runs, so a second click cannot send a
            // second save.
            this.btnSave.Enabled = false;

            // _params is reused between clicks, so it is cleared first; otherwise Add would append
            // a second value to each key.
            _params.Clear();
            _params.Add("defaultDownloadPath", txtDownloadPath.Text);
            // bool.ToString sends the text "True" or "False".
            _params.Add("isNotify", chkNotify.Checked.ToString());

            if (await _client.ServerReq("UserSettingsSave", _params.ToFormUrlEncodedContent()))
            {
                Close();
                return;
            }

            MessageBox.Show("Ayarlar kaydedilemedi!", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            this.btnSave.Enabled = true;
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
            this.txtDownloadPath = new TextBox();
            this.btnBrowse = new Button();
            this.chkNotify = new CheckBox();
            this.btnSave = new Button();
            this.selectFolder = new FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(40, 29);
            this.label1.Name = "label1";
            this.label1.Text = "İndirilenler Klasörü";
            // 
            // txtDownloadPath
            // 
            this.txtDownloadPath.Location = new Point(40, 49);
            this.txtDownloadPath.Name = "txtDownloadPath";
            this.txtDownloadPath.Size = new Size(259, 22);
            this.txtDownloadPath.TabIndex = 0;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new Point(305, 45);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new Size(34, 30);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
            // 
            // chkNotify
            // 
            this.chkNotify.AutoSize = true;
            this.chkNotify.Location = new Point(40, 89);
            this.chkNotify.Name = "chkNotify";
            this.chkNotify.TabIndex = 2;
            this.chkNotify.Text = "Bildirimleri göster";
            this.chkNotify.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Location = new Point(118, 138);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(131, 30);
            this.btnSave.TabIndex = 3;
            this.btnSave.Text = "Kaydet";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // GeneralSettings
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(380, 190);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.chkNotify);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.txtDownloadPath);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GeneralSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Genel Ayarlar";
            this.Load += new EventHandler(this.GeneralSettings_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

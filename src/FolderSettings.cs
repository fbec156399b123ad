/*
 * Edits the settings of one backup folder in a fixed dialog. On load, three combo boxes are filled
 * with (value, text) pairs from helper lists, and each is set to the backup's current value. Save
 * normalises the extension list, sends every setting to the server as form-encoded data, and lets
 * the server's reply decide whether the local copy is updated and the form closes. The extension
 * text box is enabled only while the extension choice is something other than All.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using SybeFen.Functions;
using SybeFen.Functions.Enums;
using SybeFen.Models;

namespace SybeFen
{
    public class FolderSettings : Form
    {
        /// <summary>
        /// The folder being edited: it supplies the initial selections and the path and id sent to
        /// the server, and it is passed on to the local update after a save.
        /// </summary>
        private readonly Backup _backup = null;

        private ComboBox cmbxBackupType;
        private Label label1;
        private Button btnSave;
        private ComboBox cmbxDeletePeriod;
        private Label label3;
        private ComboBox cmbxBackupWithExtension;
        private Label label4;
        private TextBox txtBoxExtension;
        private Label label5;
        private readonly ServerClient _client = new ServerClient();
        private readonly Dictionary<int, string> _typeData = new Dictionary<int, string>();
        private readonly Dictionary<int, string> _periodData = new Dictionary<int, string>();
        /// <summary>
        /// Reused on every save, so it is cleared before refilling; NameValueCollection.Add would
        /// otherwise append a second value under each key.
        /// </summary>
        private readonly NameValueCollection _params = new NameValueCollection();
        private IContainer components = null;

        public FolderSettings(Backup backup)
        {
            _backup = backup;

            InitializeComponent();
        }

        private void FolderSettings_Load(object sender, EventArgs e)
        {
            GetBackupTypePeriodData();
        }

        private void GetBackupTypePeriodData()
        {
            // Each list item exposes Item1 as the value and Item2 as the shown text, so
            // SelectedValue returns Item1.
            cmbxBackupType.DataSource = BackupTypesHelper.BackupTypesToArrayList();
            cmbxBackupType.DisplayMember = "Item2";
            cmbxBackupType.ValueMember = "Item1";


            cmbxDeletePeriod.DataSource = DeletePeriodTypeHelper.DeletePeriodTypeToArrayList();
            cmbxDeletePeriod.DisplayMember = "Item2";
            cmbxDeletePeriod.ValueMember = "Item1";

            cmbxBackupWithExtension.DataSource = BackupWithExtensionHelper.BackupWithExtensionToArrayList();
            cmbxBackupWithExtension.DisplayMember = "Item2";
            cmbxBackupWithExtension.ValueMember = "Item1";

            // Selecting by display text only works if MyToString returns exactly the
            // description shown in the list. Otherwise the combo keeps its first item.
            cmbxBackupType.Text = BackupTypesHelper.MyToString(_backup.BackupTypeId);
            cmbxDeletePeriod.Text = DeletePeriodTypeHelper.MyToString(_backup.DeletePeriodType);
            cmbxBackupWithExtension.Text = BackupWithExtensionHelper.MyToString(_backup.BackupWithExtension);

            txtBoxExtension.Text = _backup.SelectedExtensions;
            txtBoxExtension.Enabled = (BackupWithExtension)cmbxBackupWithExtension.SelectedValue != BackupWithExtension.All;
        }


        /// <summary>
        /// Only the delete-period and extension combos are checked, because they keep the default
        /// editable style; the backup-type combo is a DropDownList.
        /// </summary>
        private async void btnSave_Click(object sender, EventArgs e)
        {
            // An editable combo box left with no item selected (typed text that matches none) has
            // a null SelectedValue, which the enum casts below cannot take.
            if (cmbxDeletePeriod.SelectedValue == null || cmbxBackupWithExtension.SelectedValue == null)
            {
                MessageBox.Show("Lütfen listeden bir seçim yapınız!", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Stops a second click from sending another request while the first is awaited.
            this.btnSave.Enabled = false;

            var backupType = (BackupTypes)cmbxBackupType.SelectedValue;
            // No control on this form sets the period, so every save sends OnceAnHour.
            var backupPeriod = Periods.OnceAnHour;
            var deletePeriod = (DeletePeriodType)cmbxDeletePeriod.SelectedValue;
            var backupWithExtension = (BackupWithExtension)cmbxBackupWithExtension.SelectedValue;
            // Lowercases, trims and strips dots and spaces: " .PDF, .Docx " becomes "pdf,docx".
            var extensions = txtBoxExtension.Text.ToLower().Trim().Replace(".","").Replace(" ", "");



            _params.Clear();
            _params.Add("path", _backup.Path);
            _params.Add("id", $"{ _backup.Id}");
            // Enums go over the wire as their hash code, which for an int-backed enum equals its
            // numeric value.
            _params.Add("typeId", $"{ backupType.GetHashCode()}");
            _params.Add("periodId", $"{ backupPeriod.GetHashCode()}");
            _params.Add("deletePeriodId", $"{ deletePeriod.GetHashCode()}");
            _params.Add("backupWithExtension", $"{ backupWithExtension.GetHashCode()}");
            _params.Add("extensions", $"{ extensions}");

            // The save button stays disabled until the server replies. It is re-enabled on
            // success, just before the form closes, and when the server does not save.
            if (!await _client.ServerReq("FolderSettingsSave", _params.ToFormUrlEncodedContent(),
               o => {

                   // ServerReq runs this only on a true status, so the local copy changes only
                   // after the server has saved.
                   CloudService.FolderSettingsSave(_backup, backupType, backupPeriod, deletePeriod, backupWithExtension, extensions);

                   // status is read through dynamic, so a reply without a bool status member
                   // throws at run time.
                   if ((bool)((dynamic)o).status)
                   { btnSave.Enabled = true; Close(); }
                   else
                       MessageBox.Show("Hata", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
               }
            ))
                btnSave.Enabled = true;

        }

        /// <summary>
        /// Binding a data source raises this event; before ValueMember is set, SelectedValue is the
        /// whole item, and it can also be null, so the cast may fail. The empty catch leaves the
        /// text box as it is in those cases.
        /// </summary>
        private void cmbxBackupWithExtension_SelectedValueChanged(object sender, EventArgs e)
        {
            try
            {
                var backupWithExtension = (BackupWithExtension)cmbxBackupWithExtension.SelectedValue;

                txtBoxExtension.Enabled = backupWithExtension != BackupWithExtension.All;

            }
            catch (Exception)
            {
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout, which also wires the save click, the extension combo's change event and
        /// the form's Load handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.cmbxBackupType = new ComboBox();
            this.label1 = new Label();
            this.btnSave = new Button();
            this.cmbxDeletePeriod = new ComboBox();
            this.label3 = new Label();
            this.cmbxBackupWithExtension = new ComboBox();
            this.label4 = new Label();
            this.txtBoxExtension = new TextBox();
            this.label5 = new Label();
            this.SuspendLayout();
            // 
            // cmbxBackupType
            // 
            this.cmbxBackupType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbxBackupType.FormattingEnabled = true;
            this.cmbxBackupType.Location = new Point(40, 47);
            this.cmbxBackupType.Margin = new Padding(3, 2, 3, 2);
            this.cmbxBackupType.Name = "cmbxBackupType";
            this.cmbxBackupType.Size = new Size(299, 24);
            this.cmbxBackupType.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(40, 29);
            this.label1.Name = "label1";
            this.label1.Size = new Size(103, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "Yedekleme Tipi";
            // 
            // btnSave
            // 
            this.btnSave.Location = new Point(118, 328);
            this.btnSave.Margin = new Padding(3, 2, 3, 2);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(131, 30);
            this.btnSave.TabIndex = 4;
            this.btnSave.Text = "Kaydet";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // cmbxDeletePeriod
            // 
            this.cmbxDeletePeriod.FormattingEnabled = true;
            this.cmbxDeletePeriod.Location = new Point(40, 280);
            this.cmbxDeletePeriod.Name = "cmbxDeletePeriod";
            this.cmbxDeletePeriod.Size = new Size(296, 24);
            this.cmbxDeletePeriod.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(37, 261);
            this.label3.Name = "label3";
            this.label3.Size = new Size(161, 16);
            this.label3.TabIndex = 6;
            this.label3.Text = "Silinen dosyalar için işlem";
            // 
            // cmbxBackupWithExtension
            // 
            this.cmbxBackupWithExtension.FormattingEnabled = true;
            this.cmbxBackupWithExtension.Location = new Point(40, 101);
            this.cmbxBackupWithExtension.Name = "cmbxBackupWithExtension";
            this.cmbxBackupWithExtension.Size = new Size(299, 24);
            this.cmbxBackupWithExtension.TabIndex = 7;
            this.cmbxBackupWithExtension.SelectedValueChanged += new EventHandler(this.cmbxBackupWithExtension_SelectedValueChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(40, 82);
            this.label4.Name = "label4";
            this.label4.Size = new Size(77, 16);
            this.label4.TabIndex = 8;
            this.label4.Text = "Yedekleme";
            // 
            // txtBoxExtension
            // 
            this.txtBoxExtension.Location = new Point(40, 179);
            this.txtBoxExtension.Multiline = true;
            this.txtBoxExtension.Name = "txtBoxExtension";
            this.txtBoxExtension.Size = new Size(296, 69);
            this.txtBoxExtension.TabIndex = 9;
            // 
            // label5
            // 
            this.label5.Location = new Point(40, 128);
            this.label5.Name = "label5";
            this.label5.Size = new Size(296, 48);
            this.label5.TabIndex = 10;
            this.label5.Text = "Yedeklenmesini istediğiniz dosyaların uzantı isimlerini virgül ile ayırarak yazınız (örn: xlsx,docx,pdf,jpg,mp4)";
            // 
            // FolderSettings
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(380, 378);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtBoxExtension);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cmbxBackupWithExtension);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmbxDeletePeriod);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbxBackupType);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(3, 2, 3, 2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FolderSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Yedekleme Ayarları";
            this.Load += new EventHandler(this.FolderSettings_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

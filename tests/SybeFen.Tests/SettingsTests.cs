/*
 * Tests the folder and general settings dialogs, logout and the tray icon on the shared main
 * window. Each dialog is built and shown on the UI thread, and its private controls and handlers
 * are driven by reflection. Results are read back from the local database, the portal or the
 * registry. Tests that change shared state, such as portal settings, the token or the window's
 * visibility, restore it in finally blocks so later tests start from a signed-in, visible window.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using SybeFen.Functions;
using SybeFen.Functions.Enums;
using SybeFen.Models;
using Xunit;

namespace SybeFen.Tests
{
    [Collection("Main window")]
    public class SettingsTests
    {
        private readonly MainWindow _main;

        public SettingsTests(MainWindow main) => _main = main;

        /// <summary>
        /// Blocks on the portal request. The onData callback captures the data part of the answer
        /// for the caller.
        /// </summary>
        private static dynamic UserSettings()
        {
            dynamic settings = null;
            Assert.True(new ServerClient().ServerReq("GetUserSettings", onData: o => settings = o.data).Result);
            return settings;
        }

        [Fact]
        public void FolderSettings_SavesTypeFilterAndDeletionPolicy()
        {
            Backup root = _main.AddFolder(_main.Folder("Set", new Dictionary<string, string> { ["s.pdf"] = "s" }));
            // Built on the UI thread so that its controls belong to the thread that later reads
            // and sets them.
            var dialog = _main.Ui(() => { var d = new FolderSettings(root); d.Show(); return d; });

            // A delete period typed to match no item leaves the combo box with no selection.
            _main.Ui(() => MainWindow.Field<ComboBox>(dialog, "cmbxDeletePeriod").SelectedIndex = -1);
            // Posted because the refused save shows a message box, which Answer then closes.
            _main.Post(() => MainWindow.Click(dialog, "btnSave_Click"));
            // The refusal leaves the dialog open, so the same instance is filled in next.
            Assert.Contains("seçim", _main.Answer());

            _main.Ui(() =>
            {
                MainWindow.Field<ComboBox>(dialog, "cmbxBackupType").SelectedValue = BackupTypes.WithVersion;
                MainWindow.Field<ComboBox>(dialog, "cmbxDeletePeriod").SelectedValue = DeletePeriodType.FifteenDayLater;
                MainWindow.Field<ComboBox>(dialog, "cmbxBackupWithExtension").SelectedValue = BackupWithExtension.SelectedExtension;
                // Saved as "pdf,docx": the spaces are trimmed, the leading dot is dropped and the
                // case is lowered.
                MainWindow.Field<TextBox>(dialog, "txtBoxExtension").Text = " .PDF, Docx";
                MainWindow.Click(dialog, "btnSave_Click");
            });
            // Only a successful save closes the dialog. Waiting on disposal means the row has been
            // written before it is read.
            MainWindow.WaitFor(() => dialog.IsDisposed);

            var row = MainWindow.Sql.FetchSingle<Backup>($"SELECT * FROM Backup WHERE Id={root.Id}");
            Assert.Equal(BackupTypes.WithVersion, row.BackupTypeId);
            Assert.Equal(DeletePeriodType.FifteenDayLater, row.DeletePeriodType);
            Assert.Equal(BackupWithExtension.SelectedExtension, row.BackupWithExtension);
            Assert.Equal("pdf,docx", row.SelectedExtensions);
        }

        [Fact]
        public void GeneralSettings_LoadsAndSavesTheDownloadFolderAndNotifications()
        {
            string folder = Path.Combine(_main.Root, "dl");
            var dialog = _main.Ui(() => { var d = new GeneralSettings(); d.Show(); return d; });
            var path = MainWindow.Field<TextBox>(dialog, "txtDownloadPath");
            // The dialog fills the path after it is shown, so the test waits until it matches the
            // main window's download folder.
            MainWindow.WaitFor(() => _main.Ui(() => path.Text) == _main.DownloadFolder);
            try
            {
                _main.Ui(() =>
                {
                    path.Text = folder;
                    MainWindow.Field<CheckBox>(dialog, "chkNotify").Checked = false;
                    MainWindow.Click(dialog, "btnSave_Click");
                });
                MainWindow.WaitFor(() => dialog.IsDisposed);

                // Read back from the portal, not from the dialog, so the check covers the save
                // request itself.
                dynamic saved = UserSettings();
                Assert.Equal(folder, (string)saved.DefaultDownloadPath);
                Assert.False((bool)saved.IsNotify);
            }
            finally
            {
                // Puts the portal settings back to the window's download folder with notifications
                // on, whether or not the assertions passed.
                var old = new NameValueCollection { { "defaultDownloadPath", _main.DownloadFolder }, { "isNotify", "True" } };
                Assert.True(new ServerClient().ServerReq("UserSettingsSave", old.ToFormUrlEncodedContent()).Result);
            }
        }

        [Fact]
        public void Logout_ForgetsTheTokenAndOpensTheSignInWindow()
        {
            // Stores a token in the registry first, so the test can see that logout removes it.
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\CloudService\"))
                key.SetValue("Token", AuthData.Token);
            Login login = null;
            try
            {
                _main.Call("ctxMenuLogout_Click", null, EventArgs.Empty);

                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\CloudService\"))
                    Assert.DoesNotContain("Token", key.GetValueNames());
                Assert.Null(AuthData.Token);
                Assert.False(Login.IsLogin);
                // The sign-in window is expected to be the most recently opened form.
                login = _main.Ui(() => Application.OpenForms[Application.OpenForms.Count - 1] as Login);
                // While the sign-in window is open, the main window stays disabled.
                Assert.True(_main.Ui(() => login.Visible && !_main.Form.Enabled));
            }
            finally
            {
                // Restores the window to enabled, shown and normal, because logout left it
                // disabled behind the sign-in window.
                _main.Ui(() =>
                {
                    login?.Dispose();
                    _main.Form.Enabled = true;
                    _main.Form.Show();
                    _main.Form.WindowState = FormWindowState.Normal;
                });
                Login.IsLogin = true;
                // Logout cleared the token, so a new sign-in gives the later tests a valid one.
                Stand.SignIn(false);
            }
        }

        [Fact]
        public void Tray_MinimizingHidesTheWindowAndDoubleClickBringsItBack()
        {
            var tray = _main.Control<NotifyIcon>("minCloud");

            _main.Ui(() => _main.Form.WindowState = FormWindowState.Minimized);

            // Minimizing hides the form and shows the tray icon with its background balloon title.
            MainWindow.WaitFor(() => _main.Ui(() => !_main.Form.Visible && tray.Visible));
            MainWindow.WaitFor(() => _main.Ui(() => tray.BalloonTipTitle) == "Yedekleme arka planda çalışıyor.");

            // Passes the arguments of a left-button double click, as the tray would raise it.
            _main.Call("minCloud_MouseDoubleClick", null, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
            MainWindow.WaitFor(() => _main.Ui(() => _main.Form.Visible && _main.Form.WindowState == FormWindowState.Normal));
        }
    }
}

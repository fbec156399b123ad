/*
 * Drives the shared main window through its backup, download and version menus and checks the
 * results both on the FTP server and in the Backup rows of the application's SQL store. Each test
 * first builds a local folder with the window's Folder helper and registers it with AddFolder; the
 * row that comes back supplies the Id under which uploads land, as "/{Id}/{folder name}/...".
 * Uploads are expected to succeed only between Stand.SignIn(true) and Stand.SignIn(false), and the
 * tests that sign in undo it before they end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using SybeFen.Functions;
using SybeFen.Functions.Enums;
using SybeFen.Models;
using Xunit;

namespace SybeFen.Tests
{
    /// <summary>
    /// Being in the "Main window" collection means xUnit does not run these tests in parallel with
    /// the other classes of that collection, and it passes the shared MainWindow into the
    /// constructor.
    /// </summary>
    [Collection("Main window")]
    public class BackupTests
    {
        private readonly MainWindow _main;
        private readonly FtpHelper _ftp = new FtpHelper();

        public BackupTests(MainWindow main) => _main = main;

        /// <summary>
        /// Returns the single Backup row that matches the given WHERE clause, which is pasted into
        /// the query text as it stands.
        /// </summary>
        private static Backup Row(string where) => MainWindow.Sql.FetchSingle<Backup>($"SELECT * FROM Backup WHERE {where}");

        [Fact]
        public async Task BackUpNow_UploadsUnderTheRootIdOnlyWhilePaid()
        {
            string path = _main.Folder("Photos", new Dictionary<string, string> { ["a.jpg"] = "1", ["s/b.jpg"] = "22" });
            Backup root = _main.AddFolder(path);
            string singlePath = Path.Combine(_main.Folder("Single", new Dictionary<string, string> { ["single.jpg"] = "3" }), "single.jpg");
            _main.Call("FileOrFolderAdd", singlePath, false);
            _main.WaitIdle();
            // Looks up the row the add created by its full local path, so that its Id and
            // LastBackup can be compared later.
            Backup single = Row($"Path='{singlePath}'");
            try
            {
                _main.Call("ListRefresh");
                _main.Select("listViewFolders", root);
                // Runs a backup before signing in; the check below expects nothing to have reached
                // the server.
                _main.Call("lvCtxMenuItemBackup_Click", null, EventArgs.Empty);
                _main.WaitIdle();
                Assert.False(await _ftp.FileExists($"/{root.Id}/Photos/a.jpg"));

                Stand.SignIn(true);
                // A backup that fails on the FTP connection leaves the window idle again.
                Stand.FtpOffline(() =>
                {
                    _main.Call("lvCtxMenuItemBackup_Click", null, EventArgs.Empty);
                    _main.WaitIdle();
                });
                // BackUp is called with the folder and the single file together.
                _main.BackUp(root, single);

                Assert.True(await _ftp.FileExists($"/{root.Id}/Photos/a.jpg"));
                Assert.True(await _ftp.FileExists($"/{root.Id}/Photos/s/b.jpg"));
                // Reads the row again, since the copy fetched earlier still holds its values from
                // before the upload.
                Assert.True(Row($"Id={root.Id}").IsBackedup);
                // An unchanged single file is not uploaded again.
                DateTime lastBackup = Row($"Id={single.Id}").LastBackup;
                // Waits a little over one second, so that a second upload would store a different
                // LastBackup even if times are kept to whole seconds; an equal value therefore
                // means no upload took place.
                System.Threading.Thread.Sleep(1100);
                _main.BackUp(single);
                Assert.Equal(lastBackup, Row($"Id={single.Id}").LastBackup);
            }
            finally
            {
                Stand.SignIn(false);
            }
        }

        [Fact]
        public void Download_SavesTheBackedUpTreeInTheDownloadFolder()
        {
            string path = _main.Folder("Music", new Dictionary<string, string> { ["m.mp3"] = "song", ["x/n.mp3"] = "other" });
            Backup root = _main.AddFolder(path);
            Stand.SignIn(true);
            _main.BackUp(root);
            Stand.SignIn(false);

            _main.Select("listViewFolders", root);
            _main.Call("lvCtxMenuItemDownload_Click", null, EventArgs.Empty);
            _main.WaitIdle();

            Assert.Equal("song", File.ReadAllText(Path.Combine(_main.DownloadFolder, "Music", "m.mp3")));
            Assert.Equal("other", File.ReadAllText(Path.Combine(_main.DownloadFolder, "Music", "x", "n.mp3")));
        }

        [Fact]
        public async Task VersionedFolder_KeepsTheOldCopyAndTheVersionsMenuDownloadsIt()
        {
            string path = _main.Folder("Notes", new Dictionary<string, string> { ["n.txt"] = "old" });
            Backup root = _main.AddFolder(path);
            // Turns on versioned backup for the folder, so that a changed file is kept as an older
            // version rather than simply replaced.
            CloudService.FolderSettingsSave(root, BackupTypes.WithVersion, Periods.OnceAnHour, DeletePeriodType.None, BackupWithExtension.All, "");
            Stand.SignIn(true);
            _main.BackUp(root);
            File.WriteAllText(Path.Combine(path, "n.txt"), "new text");
            // Folder has only n.txt, so Single() both returns its row and checks that no other
            // file was registered.
            SubFile file = _main.Files(root).Single();
            // Without a version slot the current copy is not overwritten.
            Stand.PortalRefuses(() => _main.BackUp(root));
            string remote = Path.Combine(_main.Root, "remote-n.txt");
            // Fetches the current server copy to show that the refused pass left the first
            // upload's content in place.
            Assert.True(await _ftp.Download(remote, $"/{root.Id}/Notes/n.txt", new Progress<FluentFTP.FtpProgress>()));
            Assert.Equal("old", File.ReadAllText(remote));
            // With the portal no longer refusing, this pass moves the old copy aside and uploads
            // the new text.
            _main.BackUp(root);
            Stand.SignIn(false);
            // Waits until a version row for n.txt is marked IsMoved=1, that is, until the old copy
            // has been moved into its version location.
            MainWindow.WaitFor(() => MainWindow.Sql.CheckIfExists($"SELECT COUNT(*) FROM VersionedFileData WHERE FileId={file.Id} AND IsMoved=1"));
            var version = MainWindow.Sql.FetchSingle<VersionedFileData>($"SELECT * FROM VersionedFileData WHERE FileId={file.Id}");
            Assert.True(await _ftp.FileExists(version.RemotePath));

            _main.Select("listViewFolders", root);
            // Double-clicking the selected root opens it, so that its files can be selected in the
            // same list.
            _main.Call("listViewFolders_MouseDoubleClick", null, null);
            _main.Select("listViewFolders", file);
            _main.Call("ListItemCtxMenuOpened", null, EventArgs.Empty);
            var menu = _main.Control<ToolStripMenuItem>("lvCtxMenuItemVersioned");
            // Takes the first entry of the versions submenu that the context-menu handler filled
            // in, and that entry's first sub-item, and passes it to the click handler as the
            // sender.
            var download = _main.Ui(() => ((ToolStripMenuItem)menu.DropDownItems[0]).DropDownItems[0]);
            _main.Call("VersionedSubItemOnClick", download, EventArgs.Empty);

            // Downloaded version is named from the file's base name, a dash and the version name,
            // followed by the original extension.
            string saved = Path.Combine(_main.DownloadFolder, $"n-{version.VersionName}.txt");
            MainWindow.WaitFor(() => File.Exists(saved) && File.ReadAllText(saved) == "old");
            // The finished download (100 percent) leaves the bar full.
            MainWindow.WaitFor(() => _main.Ui(() => _main.Control<ProgressBar>("progressFtpBackup").Value) == 100);
            // Steps back out of the folder so that the shared window is not left inside it.
            _main.Call("tsBtnBack_Click", null, EventArgs.Empty);
        }
    }
}

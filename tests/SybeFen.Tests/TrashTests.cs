/*
 * Tests of the trash flow: removing roots from the folder list, browsing and downloading trashed
 * items, marking them for complete removal, the scheduled deletion pass and restoring. BackedUp
 * creates folders on disk, adds them and backs them up, and Remove drives the list's delete item
 * through its confirmation. The tests then check the database rows through Row and _main.Files,
 * the trash list, the FTP server and the download folder. Rows are matched by Id or path rather
 * than by name, because roots from other runs may share a name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SybeFen.Models;
using Xunit;

namespace SybeFen.Tests
{
    [Collection("Main window")]
    public class TrashTests
    {
        private readonly MainWindow _main;

        public TrashTests(MainWindow main) => _main = main;

        /// <summary>
        /// Re-reads the row by Id, so flags are current; gives null once the row is deleted.
        /// </summary>
        private static Backup Row(Backup root) => MainWindow.Sql.FetchSingle<Backup>($"SELECT * FROM Backup WHERE Id={root.Id}");

        private Backup[] BackedUp(params string[] names)
        {
            // Each root gets a top file and a nested one, for example "Bin" gives Bin.txt holding
            // "Bin" and d/Bin-2.txt holding "2", so both levels can be checked.
            var roots = names.Select(n => _main.AddFolder(_main.Folder(n, new Dictionary<string, string> { [n + ".txt"] = n, ["d/" + n + "-2.txt"] = "2" }))).ToArray();
            // The backup runs between Stand.SignIn(true) and Stand.SignIn(false).
            Stand.SignIn(true);
            _main.BackUp(roots);
            Stand.SignIn(false);
            return roots;
        }

        private void Remove(params Backup[] roots)
        {
            // Refreshing first makes newly added roots appear in the list before they are
            // selected.
            _main.Call("ListRefresh");
            _main.Select("listViewFolders", roots);
            // Posted because the handler raises a confirmation box, answered and checked on the
            // next line.
            _main.Post("lvCtxMenuItemSil_Click", null, EventArgs.Empty);
            Assert.Equal("Emin misiniz?", _main.Answer());
            // The answered box may let this check in before the handler goes on, so the roots must
            // also have left the folder list.
            MainWindow.WaitFor(() => !(bool)_main.Get("_isSubControl") && _main.Ui(() => _main.Control<ListView>("listViewFolders") is var list
                && list.Enabled && !list.Items.Cast<ListViewItem>().Any(i => roots.Any(r => MainWindow.Shows(i, r)))));
        }

        [Fact]
        public void Remove_TrashesBackedUpRootsAndDropsTheOthers()
        {
            // One root is backed up and one only added, so a single removal covers both cases.
            Backup kept = BackedUp("Kept")[0];
            Backup plain = _main.AddFolder(_main.Folder("Plain", new Dictionary<string, string> { ["p.txt"] = "p" }));

            Remove(kept, plain);

            // A backed-up root stays as a row flagged IsDeleted, its files too.
            Assert.True(Row(kept).IsDeleted);
            Assert.All(_main.Files(kept), f => Assert.True(f.IsDeleted));
            // A root never backed up is deleted outright, with its files.
            Assert.Null(Row(plain));
            Assert.Empty(_main.Files(plain));
            Assert.Contains("Kept", _main.Items("listViewFolderTrash"));
            // Matched by row, since a root of another run may carry the same name.
            Assert.DoesNotContain(_main.Ui(() => _main.Control<ListView>("listViewFolders").Items.Cast<ListViewItem>().ToList()), i => MainWindow.Shows(i, kept));
        }

        [Fact]
        public void Trash_BrowsesDownloadsAndRemovesCompletely()
        {
            Backup root = BackedUp("Bin")[0];
            Remove(root);

            _main.Select("listViewFolderTrash", root);
            // Double-clicking opens the trashed root, listing its top-level entries: the file and
            // the folder d.
            _main.Call("listViewFolderTrash_MouseDoubleClick", null, null);
            Assert.Equal(new[] { "Bin.txt", "d" }, _main.Items("listViewFolderTrash").OrderBy(t => t));
            // Selecting a file shows its name in lbl_DirName.
            _main.Select("listViewFolderTrash", _main.Files(root).Single(f => f.Name == "Bin.txt"));
            Assert.Equal("Bin.txt", _main.Ui(() => _main.Control<Label>("lbl_DirName").Text));
            // Back returns to the list of trashed roots.
            _main.Call("tsBtnBack_Click", null, EventArgs.Empty);
            MainWindow.WaitFor(() => _main.Items("listViewFolderTrash").Contains("Bin"));

            _main.Select("listViewFolderTrash", root);
            // Downloading the selected root writes its tree under DownloadFolder/<root name>,
            // nested folders included; WaitIdle waits for the background work.
            _main.Call("trashBtnDownload_Click", null, EventArgs.Empty);
            _main.WaitIdle();
            Assert.Equal("2", File.ReadAllText(Path.Combine(_main.DownloadFolder, "Bin", "d", "Bin-2.txt")));

            _main.Call("trashBtnRemoveCompletely_Click", null, EventArgs.Empty);
            _main.WaitIdle();
            Assert.True(Row(root).CompletelyRemoved);
            // The removal date must be about ten days ahead, checked with a day's margin either
            // side.
            Assert.InRange(Row(root).CompletelyRemovedDate.Value, DateTime.Now.AddDays(9), DateTime.Now.AddDays(11));
            Assert.All(_main.Files(root), f => Assert.True(f.CompletelyRemoved));
        }

        [Fact]
        public async System.Threading.Tasks.Task ScheduledPass_DeletesItemsDueForRemovalFromTheServer()
        {
            Backup root = BackedUp("Due")[0];
            // A root never removed serves as the control that the pass must leave alone.
            Backup other = _main.AddFolder(_main.Folder("Other", new Dictionary<string, string> { ["o.txt"] = "o" }));
            Remove(root);
            _main.Select("listViewFolderTrash", root);
            _main.Call("trashBtnRemoveCompletely_Click", null, EventArgs.Empty);
            _main.WaitIdle();
            // Ten days later the removal is due.
            foreach (string table in new[] { "Backup", "SubFile" })
                await MainWindow.Sql.ExecuteNonQueryAsync($"UPDATE {table} SET CompletelyRemovedDate='2000-01-01 00:00:00' WHERE CompletelyRemoved=1");
            // Rows of other roots that share an Id with a removed row of the other table stay.
            var shared = MainWindow.Sql.ExecuteQueryAndFetchData<Backup>($"SELECT * FROM Backup WHERE Id IN (SELECT Id FROM SubFile WHERE RootFolderId={root.Id}) AND Path NOT LIKE '{root.Path}%'");
            // SubFile rows of other roots whose Id equals that of a Backup row under the removed
            // root's path.
            var sharedFiles = MainWindow.Sql.ExecuteQueryAndFetchData<SubFile>($"SELECT * FROM SubFile WHERE Id IN (SELECT Id FROM Backup WHERE Path LIKE '{root.Path}%') AND RootFolderId!={root.Id}");
            // A trashed single file due fifteen days after a deletion date it lacks is not due.
            string single = Path.Combine(_main.Folder("Undated", new Dictionary<string, string> { ["u.txt"] = "u" }), "u.txt");
            // A single file is added on its own, not as part of a folder.
            _main.Call("FileOrFolderAdd", single, false);
            _main.WaitIdle();
            Backup undated = MainWindow.Sql.FetchSingle<Backup>($"SELECT * FROM Backup WHERE Path='{single}'");
            // The row is turned into a trashed, backed-up one with a fifteen-day period but no
            // deletion date.
            undated.IsBackedup = undated.IsDeleted = true;
            undated.DeletePeriodType = Functions.Enums.DeletePeriodType.FifteenDayLater;
            undated.DeletionDate = null;
            MainWindow.Sql.InsertOrUpdateData(new List<Backup> { undated });

            // The scheduled pass is run directly, with no cancellation.
            _main.Call("ProcessDeleteDataControl", System.Threading.CancellationToken.None);

            var ftp = new Functions.FtpHelper();
            // Backed-up files are stored on FTP under /<root Id>/<root name>/, and both levels
            // must be gone.
            Assert.False(await ftp.FileExists($"/{root.Id}/Due/Due.txt"));
            Assert.False(await ftp.FileExists($"/{root.Id}/Due/d/Due-2.txt"));
            Assert.Null(Row(root));
            Assert.Empty(_main.Files(root));
            // Backup rows for paths under the root must be gone too.
            Assert.False(MainWindow.Sql.CheckIfExists($"SELECT COUNT(*) FROM Backup WHERE Path LIKE '{root.Path}/%'"));
            Assert.NotNull(Row(other));
            Assert.Single(_main.Files(other));
            // Rows that only share an Id with a removed row must survive.
            Assert.All(shared, b => Assert.NotNull(Row(b)));
            Assert.All(sharedFiles, f => Assert.True(MainWindow.Sql.CheckIfExists($"SELECT COUNT(*) FROM SubFile WHERE Id={f.Id}")));
            // The undated single file is not due, so its row stays.
            Assert.NotNull(Row(undated));
        }

        [Fact]
        public void Restore_BringsFilesBackToTheirPlaceAndRestoreAndDownloadAlsoSavesACopy()
        {
            // Three roots are removed together; the middle one is later made stale.
            Backup[] roots = BackedUp("Back1", "Stale", "Back2");
            Remove(roots);
            // Deleting the local files means restore must bring them back from the server.
            foreach (SubFile file in roots.SelectMany(_main.Files))
                File.Delete(file.Path);
            Backup stale = roots[1];
            roots = new[] { roots[0], roots[2] };

            _main.Select("listViewFolderTrash", roots[0]);
            _main.Post("trashBtnRestore_Click", null, EventArgs.Empty);
            _main.Answer();
            MainWindow.WaitFor(() => File.Exists(Path.Combine(roots[0].Path, "d", "Back1-2.txt")) && !(bool)_main.Get("_isSubControl"));

            // A listed item whose row is gone is skipped and the next one still restored.
            _main.Select("listViewFolderTrash", stale, roots[1]);
            // The row goes after selection, so the list still shows the item.
            MainWindow.Sql.ExecuteNonQueryAsync($"DELETE FROM Backup WHERE Id={stale.Id}").Wait();
            _main.Post("trashBtnRestoreAndDownload_Click", null, EventArgs.Empty);
            _main.Answer();
            MainWindow.WaitFor(() => File.Exists(Path.Combine(roots[1].Path, "Back2.txt")) && !(bool)_main.Get("_isSubControl"));

            Assert.Equal("Back1", File.ReadAllText(Path.Combine(roots[0].Path, "Back1.txt")));
            // Restore and download also puts a copy in the download folder.
            Assert.Equal("Back2", File.ReadAllText(Path.Combine(_main.DownloadFolder, "Back2", "Back2.txt")));
            // Plain restore saves no copy.
            Assert.False(File.Exists(Path.Combine(_main.DownloadFolder, "Back1", "Back1.txt")));
            Assert.All(roots, r => Assert.False(Row(r).IsDeleted));
            // File flags are cleared after the wait above ends, so they are polled.
            MainWindow.WaitFor(() => roots.SelectMany(_main.Files).All(f => !f.IsDeleted));
        }
    }
}

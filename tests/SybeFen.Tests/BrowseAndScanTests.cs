/*
 * Checks the folder list of the shared main window: opening a root to see its contents and
 * details, going back, starting the system file manager on a folder, and the scheduled scan that
 * keeps the SubFile and Backup rows in step with the disk. Each test works by changing files on
 * disk or calling window methods by name, then waits for or reads the list items and the database
 * rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SybeFen.Models;
using Xunit;

namespace SybeFen.Tests
{
    [Collection("Main window")]
    public class BrowseAndScanTests
    {
        private readonly MainWindow _main;

        public BrowseAndScanTests(MainWindow main) => _main = main;

        [Fact]
        public void Browse_OpensAFolderShowsDetailsAndGoesBack()
        {
            string path = _main.Folder("Work", new Dictionary<string, string> { ["w.txt"] = "12345", ["sub/s.txt"] = "s" });
            Backup root = _main.AddFolder(path);

            _main.Select("listViewFolders", root);
            _main.Call("listViewFolders_MouseDoubleClick", null, null);
            // Items are sorted before the comparison, because the test does not depend on the list
            // order; one entry is the subfolder and one is the file.
            Assert.Equal(new[] { "sub", "w.txt" }, _main.Items("listViewFolders").OrderBy(t => t));

            _main.Select("listViewFolders", _main.Files(root).Single(f => f.Name == "w.txt"));
            Assert.Equal("w.txt", _main.Ui(() => _main.Control<Label>("lbl_DirName").Text));
            // File holds the five characters "12345", so its size label reads "5 B".
            Assert.Equal("5 B", _main.Ui(() => _main.Control<Label>("lbl_DirSize").Text));

            _main.Call("tsBtnRefresh_Click", null, EventArgs.Empty);
            Assert.Contains("w.txt", _main.Items("listViewFolders"));
            _main.Call("tsBtnBack_Click", null, EventArgs.Empty);
            // Back button returns to the root list; WaitFor polls until "Work" shows up again, and
            // the next assertion checks that the folder's contents are gone from it.
            MainWindow.WaitFor(() => _main.Items("listViewFolders").Contains("Work"));
            Assert.DoesNotContain("w.txt", _main.Items("listViewFolders"));
        }

        [Fact]
        public void OpenFolder_StartsTheFileManagerWithTheFolder()
        {
            string path = _main.Folder("Open", new Dictionary<string, string> { ["o.txt"] = "o" });
            Backup root = _main.AddFolder(path);
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
            // Puts the stubs folder first on PATH, joined with ':' as on Unix, so that the stub
            // program found there is started instead of a real file manager.
            Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
            // Log comes from the directory named by SYBEFEN_STUBS, or /tmp/sybefen-stubs when that
            // variable is unset; the test passes once the log has a line equal to the folder's
            // path.
            string log = Path.Combine(Environment.GetEnvironmentVariable("SYBEFEN_STUBS") ?? "/tmp/sybefen-stubs", "explorer.log");

            _main.Select("listViewFolders", root);
            _main.Call("lvCtxMenuItemOpenFolder_Click", null, EventArgs.Empty);

            MainWindow.WaitFor(() => File.Exists(log) && File.ReadAllLines(log).Contains(path));
        }

        [Fact]
        public void ScheduledPass_RegistersNewFilesAndDropsMissingOnes()
        {
            string path = _main.Folder("Scan", new Dictionary<string, string> { ["keep.txt"] = "k", ["gone.txt"] = "g" });
            Backup root = _main.AddFolder(path);
            // Changes the disk after registration: one known file disappears and a new subfolder
            // with a file appears, so the scan has work to do in both directions.
            File.Delete(Path.Combine(path, "gone.txt"));
            Directory.CreateDirectory(Path.Combine(path, "new"));
            File.WriteAllText(Path.Combine(path, "new", "fresh.txt"), "f");
            // A temp table that a failed earlier scan left behind does not stop this one.
            MainWindow.Sql.ExecuteNonQueryAsync("CREATE TEMP TABLE tempBackupPaths (Path TEXT)", true).Wait();

            // Runs one scheduled pass directly, passing null as its single argument.
            _main.Call("DoWorkAsync", new object[] { null });
            // Pass counts as finished once _semaphore is free again (count 1) and _isSubControl is
            // false; 120 is the limit handed to WaitFor.
            MainWindow.WaitFor(() => ((SemaphoreSlim)_main.Get("_semaphore")).CurrentCount == 1 && !(bool)_main.Get("_isSubControl"), 120);

            // Only keep.txt and the new fresh.txt are left, each with a path that starts at the
            // root folder's own name.
            Assert.Equal(new[] { "/Scan/keep.txt", "/Scan/new/fresh.txt" }, _main.Files(root).Select(f => f.BackedupPath));
            // Scan also adds a Backup row for the new subfolder, with UstId pointing at the root.
            Assert.True(MainWindow.Sql.CheckIfExists($"SELECT COUNT(*) FROM Backup WHERE Path='{path}/new' AND UstId={root.Id}"));
        }

        [Fact]
        public void Scan_RelinksFilesThatNowLieUnderAnEnclosingRoot()
        {
            string outer = _main.Folder("Outer", new Dictionary<string, string> { ["Inner/i.txt"] = "i" });
            // Inner is registered as a root of its own before its enclosing folder.
            Backup inner = _main.AddFolder(Path.Combine(outer, "Inner"));

            // Adding Outer afterwards should move the files that lie under Inner over to Outer.
            Backup root = _main.AddFolder(outer);

            SubFile file = MainWindow.Sql.FetchSingle<SubFile>($"SELECT * FROM SubFile WHERE Path='{outer}/Inner/i.txt'");
            // Once Outer is added, i.txt belongs to Outer and its backed-up path begins at Outer,
            // not at Inner.
            Assert.Equal(root.Id, file.RootFolderId);
            Assert.Equal("/Outer/Inner/i.txt", file.BackedupPath);
            Assert.NotEqual(inner.Id, file.RootFolderId);
        }
    }
}

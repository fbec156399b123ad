/*
 * Drives the shared main window through its load, folder adding and file adding. Each step is
 * checked against the rows in the local Backup and SubFile tables, the list views and the FTP
 * server. Handlers that show a message box are posted, and their box is then answered. Handlers
 * that only work are called and then awaited until idle. Portal and FTP failures are simulated
 * through Stand for the span of one block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SybeFen.Functions;
using SybeFen.Models;
using Xunit;

namespace SybeFen.Tests
{
    /// <summary>
    /// Every class in this collection shares one MainWindow fixture, so rows added by one test stay
    /// visible to the others.
    /// </summary>
    [Collection("Main window")]
    public class LoadAndAddTests
    {
        private readonly MainWindow _main;

        public LoadAndAddTests(MainWindow main) => _main = main;

        [Fact]
        public void Load_SyncsWithThePortalAndShowsLogsSettingsAndStorage()
        {
            // GetSumOfSize reads the COUNT scalar here. Each live root row, with UstId 0 and not
            // deleted, must show as exactly one folder list item.
            Assert.Equal(MainWindow.Sql.GetSumOfSize("SELECT COUNT(*) FROM Backup WHERE UstId=0 AND IsDeleted=0"),
                _main.Ui(() => _main.Control<ListView>("listViewFolders").Items.Count));
            Assert.NotEmpty(_main.Ui(() => _main.Control<ListView>("listViewActions").Items.Cast<ListViewItem>().ToList()));
            Assert.True(Directory.Exists((string)_main.Get("_defaultDownloadPath")));
            // The window title gets its storage text only after the storage query of the load has
            // finished.
            MainWindow.WaitFor(() => _main.Ui(() => _main.Form.Text).Contains("Depolama:"));

            // A count request that fails is no mismatch: the local rows stay and are listed.
            _main.AddFolder(_main.Folder("Offline", new Dictionary<string, string> { ["o.txt"] = "o" }));
            // Taken before the failing refresh, so that any row the refresh deleted would show up
            // as a drop.
            long rows = MainWindow.Sql.GetSumOfSize("SELECT COUNT(*) FROM Backup");
            _main.Set("_refreshControl", true);
            Stand.PortalRefuses(() =>
            {
                _main.Call("GetBackupData", false, false, false);
                MainWindow.WaitFor(() => _main.Items("listViewFolders").Contains("Offline"));
            });
            Assert.Equal(rows, MainWindow.Sql.GetSumOfSize("SELECT COUNT(*) FROM Backup"));
        }

        [Fact]
        public void AddFolder_RegistersItsTreeAndRefusesItTwice()
        {
            // Folder puts Data inside a fresh random directory under Root, so its path never
            // clashes with another test's folder.
            string path = _main.Folder("Data", new Dictionary<string, string> { ["x.txt"] = "x", ["a/y.txt"] = "y", ["a/b/z.txt"] = "z" });

            Backup root = _main.AddFolder(path);

            // The '/%' suffix selects only rows below the root, not the root itself. Ordering by
            // Path puts a before a/b.
            var folders = MainWindow.Sql.ExecuteQueryAndFetchData<Backup>($"SELECT * FROM Backup WHERE Path LIKE '{path}/%' ORDER BY Path");
            Assert.Equal(new[] { "/Data/a", "/Data/a/b" }, folders.Select(f => f.BackedupPath));
            // The parent chain runs b → a → root: a's UstId is the root Id, and b's UstId is a's
            // Id.
            Assert.Equal(new[] { root.Id, folders[0].Id }, folders.Select(f => f.UstId));
            var files = _main.Files(root);
            // Sorted by Path: "/Data/a/b/z.txt" comes before "/Data/a/y.txt" because 'b' < 'y',
            // and "/Data/x.txt" is last because 'a' < 'x'.
            Assert.Equal(new[] { "/Data/a/b/z.txt", "/Data/a/y.txt", "/Data/x.txt" }, files.Select(f => f.BackedupPath));
            Assert.Equal(new[] { folders[1].Id, folders[0].Id, root.Id }, files.Select(f => f.FolderId));
            Assert.Contains(_main.Ui(() => _main.Control<ListView>("listViewFolders").Items.Cast<ListViewItem>().Select(i => i.Text).ToList()), t => t == "Data");

            // Posted, not called, because the refusal shows a message box. A blocking call would
            // wait on it until Answer closes it.
            _main.Post("FileOrFolderAdd", path, true);
            Assert.Contains("zaten var", _main.Answer());
            Assert.Equal(1, MainWindow.Sql.GetSumOfSize($"SELECT COUNT(*) FROM Backup WHERE Path='{path}'"));

            // A sibling whose name is a prefix of a backed-up root is a root of its own; the
            // backed-up root keeps its folders and remote files.
            Stand.SignIn(true);
            _main.BackUp(root);
            Stand.SignIn(false);
            // Dropping the last character turns ".../Data" into ".../Dat", a sibling whose name is
            // a prefix of the backed-up root.
            string dat = path.Substring(0, path.Length - 1);
            Directory.CreateDirectory(dat);
            File.WriteAllText(Path.Combine(dat, "p.txt"), "p");
            Backup sibling = _main.AddFolder(dat);
            Assert.False(sibling.IsBackedup);
            Assert.False(MainWindow.Sql.CheckIfExists($"SELECT COUNT(*) FROM Backup WHERE UstId={sibling.Id}"));
            Assert.Equal(files.Select(f => f.Id), _main.Files(root).Select(f => f.Id));
            // Remote files live under a directory named after the root's Id.
            Assert.True(new FtpHelper().FileExists($"/{root.Id}/Data/x.txt").Result);

            // With the FTP server out of reach, adding the folder that holds the backed-up root
            // reports the error and leaves adding free.
            Stand.FtpOffline(() =>
            {
                // The parent directory holds both Data and Dat, so this add reaches the backed-up
                // root.
                _main.Post("FileOrFolderAdd", Path.GetDirectoryName(path), true);
                Assert.Contains("hata", _main.Answer());
                // Waiting for _isSubControl to clear shows that the failed add released the busy
                // state.
                _main.WaitIdle();
            });
        }

        [Fact]
        public void AddFile_RecordsASingleFileRoot()
        {
            string folder = _main.Folder("Docs", new Dictionary<string, string> { ["report.pdf"] = "pdf" });

            // false makes the handler take the single-file branch, not the folder branch.
            _main.Call("FileOrFolderAdd", Path.Combine(folder, "report.pdf"), false);
            _main.WaitIdle();

            var row = MainWindow.Sql.FetchSingle<Backup>($"SELECT * FROM Backup WHERE Path='{folder}/report.pdf'");
            Assert.True(row.CheckArchive && row.Id > 0 && row.UstId == 0);
            // The file's content "pdf" is 3 bytes long.
            Assert.Equal(3, row.Size);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SybeFen.Functions.SQLite;
using SybeFen.Models;
using Xunit;

namespace SybeFen.Tests
{
    /// <summary>
    /// One real main window, signed in to the portal stand-in, run on its own UI thread under
    /// Xvfb. Its handlers and private steps are reached by reflection, as the program joins them.
    /// </summary>
    public sealed class MainWindow : IDisposable
    {
        private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        public CloudService Form { get; private set; }
        public readonly string Root = Path.Combine(Path.GetTempPath(), "sybefen-tests", Guid.NewGuid().ToString("N"));

        // Minimizing to the tray needs a window manager on the test display.
        private readonly Process _windowManager = Process.Start(new ProcessStartInfo("openbox") { UseShellExecute = false });

        public MainWindow()
        {
            Stand.SignIn(false);
            Login.IsLogin = true;
            var shown = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                Form = new CloudService();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.Wait(60_000));
            // The first scheduled pass starts with the load; the tests begin once it is over.
            WaitFor(() => Get("_timer") != null && ((SemaphoreSlim)Get("_semaphore")).CurrentCount == 1 && !(bool)Get("_isSubControl"), 300);
        }

        public static SqLite Sql => (SqLite)typeof(CloudService).GetField("_localSql", Any).GetValue(null);

        public object Get(string field) => typeof(CloudService).GetField(field, Any).GetValue(Form);

        public T Control<T>(string field) => (T)Get(field);

        public void Set(string field, object value) => typeof(CloudService).GetField(field, Any).SetValue(Form, value);

        /// <summary>
        /// Runs a method of the window on its UI thread and waits for it, and for the Task it
        /// returns.
        /// </summary>
        public object Call(string method, params object[] args)
        {
            object result = Ui(() => typeof(CloudService).GetMethod(method, Any).Invoke(Form, args));
            if (result is Task task)
            {
                Assert.True(task.Wait(TimeSpan.FromMinutes(3)));
                return task.GetType().GetProperty("Result")?.GetValue(task);
            }
            return result;
        }

        /// <summary>
        /// Starts a handler on the UI thread without waiting, for handlers that show a message box.
        /// </summary>
        public void Post(string method, params object[] args) =>
            Form.BeginInvoke(new Action(() => typeof(CloudService).GetMethod(method, Any).Invoke(Form, args)));

        public void Post(Action action) => Form.BeginInvoke(action);

        public static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, Any).GetValue(owner);

        /// <summary>
        /// Runs a private handler of any window (sender and event args left empty).
        /// </summary>
        public static void Click(object owner, string handler) =>
            owner.GetType().GetMethod(handler, Any).Invoke(owner, new object[] { null, EventArgs.Empty });

        /// <summary>
        /// Runs on the UI thread and waits for it; a handler left showing an unanswered box fails
        /// the test instead of blocking the run for good.
        /// </summary>
        public T Ui<T>(Func<T> action)
        {
            IAsyncResult call = Form.BeginInvoke(action);
            Assert.True(call.AsyncWaitHandle.WaitOne(TimeSpan.FromMinutes(3)), "UI thread blocked");
            return (T)Form.EndInvoke(call);
        }

        public void Ui(Action action) => Ui(() => { action(); return true; });

        /// <summary>
        /// Waits for the message box the program shows, answers it and returns its text.
        /// </summary>
        public string Answer(DialogResult result = DialogResult.OK)
        {
            Form box = null;
            WaitFor(() => (box = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm"))) != null);
            string text = (string)box.GetType().GetField("msgbox_text", Any).GetValue(box);
            box.Invoke(new Action(() => { box.DialogResult = result; box.Close(); }));
            return text;
        }

        public void WaitIdle() => WaitFor(() => !(bool)Get("_isSubControl"));

        public static void WaitFor(Func<bool> done, int seconds = 60)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// A new folder on disk with the given files (relative path → content).
        /// </summary>
        public string Folder(string name, Dictionary<string, string> files)
        {
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N").Substring(0, 8), name);
            Directory.CreateDirectory(folder);
            foreach (var file in files)
            {
                string path = Path.Combine(folder, file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file.Value);
            }
            return folder;
        }

        /// <summary>
        /// Adds a folder the way the toolbar does and returns its root row.
        /// </summary>
        public Backup AddFolder(string path)
        {
            Call("FileOrFolderAdd", path, true);
            WaitIdle();
            return Sql.FetchSingle<Backup>($"SELECT * FROM Backup WHERE Path='{path}' AND UstId=0");
        }

        public List<SubFile> Files(Backup root) => Sql.ExecuteQueryAndFetchData<SubFile>($"SELECT * FROM SubFile WHERE RootFolderId={root.Id} ORDER BY Path");

        /// <summary>
        /// Backs the root up now, as the context menu does, and waits until the sync thread has
        /// recorded every file as backed up.
        /// </summary>
        public void BackUp(params Backup[] roots)
        {
            Call("ListRefresh");
            Select("listViewFolders", roots);
            Call("lvCtxMenuItemBackup_Click", null, EventArgs.Empty);
            WaitIdle();
            WaitFor(() => roots.SelectMany(Files).Where(f => !f.IsDeleted).All(f => f.IsBackedup));
        }

        /// <summary>
        /// Selects and focuses the list items of these rows; folders and files number their Ids
        /// separately, so an item is matched by its row's type and Id.
        /// </summary>
        public void Select(string list, params BaseData[] rows) => Ui(() =>
        {
            // A list is selectable once its tab has been shown.
            Control<TabControl>("tabControl1").SelectedIndex = list == "listViewFolderTrash" ? 1 : 0;
            var view = Control<ListView>(list);
            view.SelectedItems.Clear();
            foreach (BaseData row in rows)
            {
                var item = view.Items.Cast<ListViewItem>().First(i => Shows(i, row));
                item.Selected = true;
                item.Focused = true;
            }
        });

        public static bool Shows(ListViewItem item, BaseData row) => item.Tag.GetType() == row.GetType() && ((BaseData)item.Tag).Id == row.Id;

        public string DownloadFolder => (string)Get("_defaultDownloadPath");

        public List<string> Items(string list) => Ui(() => Control<ListView>(list).Items.Cast<ListViewItem>().Select(i => i.Text).ToList());

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (IOException) { }
            _windowManager.Kill();
        }
    }

    [CollectionDefinition("Main window")]
    public class MainWindowCollection : ICollectionFixture<MainWindow> { }
}

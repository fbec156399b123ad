/*
 * End-to-end tests that drive the running application through the shared MainWindow fixture:
 * sign-in, the connectivity title, update download, log shipping and the single-instance start.
 * Each test reaches private controls and handlers by name through _main.Ui, Post and Call, reads
 * message boxes with _main.Answer, and polls with MainWindow.WaitFor until an asynchronous effect
 * shows. Tests that change global state, such as AuthData.Token, Login.IsLogin or the portal's
 * advertised version, reset it in finally blocks so later tests on the same fixture are not left
 * with it.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SybeFen.Functions;
using SybeFen.Models;
using Xunit;

namespace SybeFen.Tests
{
    /// <summary>
    /// Sharing the "Main window" collection makes xUnit run these tests one at a time and hand the
    /// same MainWindow fixture to each instance, so state changed by one test is seen by the next.
    /// </summary>
    [Collection("Main window")]
    public class SystemTests
    {
        private readonly MainWindow _main;

        public SystemTests(MainWindow main) => _main = main;

        [Fact]
        public void SignIn_RefusesEmptyAndWrongInputThenSavesTheTokenAndOpensTheMainWindow()
        {
            // With no token, the new Login is expected not to sign in on construction, which the
            // IsLogin check confirms.
            AuthData.Token = null;
            Login login = _main.Ui(() => { var l = new Login(); l.Show(); return l; });
            Assert.False(Login.IsLogin);
            var user = MainWindow.Field<TextBox>(login, "txtUserName");
            var password = MainWindow.Field<TextBox>(login, "txtPassword");
            CloudService opened = null;
            try
            {
                // Post is used for clicks that raise a message box, leaving the test thread free
                // to read and close it with Answer.
                _main.Post(() => MainWindow.Click(login, "btnLogin_Click"));
                Assert.Contains("boş bırakılamaz", _main.Answer());

                _main.Ui(() => { user.Text = "demo"; password.Text = "wrong"; });
                _main.Post(() => MainWindow.Click(login, "btnLogin_Click"));
                Assert.Contains("hatalı", _main.Answer());
                // A wrong password must leave no token behind.
                Assert.Null(AuthData.Token);

                _main.Ui(() => password.Text = "demo123");
                _main.Post(() => MainWindow.Click(login, "btnLogin_Click"));
                // Success opens a second CloudService form; the fixture's own form is excluded,
                // and the match is kept in opened so finally can dispose it.
                MainWindow.WaitFor(() => (opened = _main.Ui(() => Application.OpenForms.OfType<CloudService>().FirstOrDefault(f => f != _main.Form))) != null);
                Assert.True(Login.IsLogin);
                Assert.False(_main.Ui(() => login.Visible));
                // The token must also be saved as the Token value under
                // HKCU\Software\CloudService.
                Assert.Equal(AuthData.Token, Registry.GetValue(@"HKEY_CURRENT_USER\Software\CloudService\", "Token", null));

                // A later start with the saved token goes straight to the main window.
                Login.IsLogin = false;
                // Only constructing a Login, never showing it, is enough to sign in from the saved
                // token.
                _main.Ui(() => new Login().Dispose());
                Assert.True(Login.IsLogin);
            }
            finally
            {
                // Both forms are disposed on the UI thread and IsLogin set back so the tests that
                // follow are not left at the sign-in step.
                _main.Ui(() => { opened?.Dispose(); login.Dispose(); });
                Login.IsLogin = true;
                Stand.SignIn(false);
            }
        }

        [Fact]
        public void Connectivity_TitleShowsStorageOrNoConnection()
        {
            Func<string> title = () => _main.Ui(() => _main.Form.Text);
            // With a connection, the title shows the storage figure ending in "GB".
            MainWindow.WaitFor(() => title().Contains("Depolama:") && title().EndsWith("GB"));

            // Calling the private SetInternetStatus with false forces the offline title without
            // cutting the network.
            _main.Call("SetInternetStatus", false);
            Assert.Equal("Bağlantı Yok - Bekleniyor...", title());

            // The next ping of the 5-second watch finds the connection again.
            MainWindow.WaitFor(() => title().Contains("Depolama:"), 15);
        }

        [Fact]
        public void UpdateCheck_DownloadsANewerInstallerIntoTheTempFolder()
        {
            // The expected file name matches the last segment of the download URL given below.
            string installer = Path.Combine(Path.GetTempPath(), "sybefen-setup-99.exe");
            // Deleting first keeps a file from an earlier run from passing the check.
            File.Delete(installer);
            var listener = new HttpListener();
            // A loopback listener on a fixed port stands in for the download server and answers
            // every path with the body "installer".
            listener.Prefixes.Add("http://127.0.0.1:5091/");
            listener.Start();
            var portal = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Stopping the listener in finally makes GetContext throw, which ends the
                    // loop; IsBackground keeps the thread from holding the process open.
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; }
                    byte[] body = Encoding.UTF8.GetBytes("installer");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true };
            portal.Start();
            try
            {
                SetAppVersion("99.0.0.0", "http://127.0.0.1:5091/files/sybefen-setup-99.exe");
                // The file is checked right after the call returns, so the download must finish
                // within it.
                Helper.CheckAppVersionAndUpdate();
                Assert.Equal("installer", File.ReadAllText(installer));

                // With no newer version named, nothing is fetched.
                File.Delete(installer);
                SetAppVersion("", "");
                Helper.CheckAppVersionAndUpdate();
                Assert.False(File.Exists(installer));
            }
            finally
            {
                // Clearing the advertised version keeps later runs from downloading.
                SetAppVersion("", "");
                listener.Stop();
            }
        }

        /// <summary>
        /// Posts to the portal's Test/SetAppVersion endpoint; only the URL is escaped, and
        /// EnsureSuccessStatusCode makes a failed setup throw and fail the test.
        /// </summary>
        private static void SetAppVersion(string version, string url)
        {
            using (var http = new System.Net.Http.HttpClient())
                http.PostAsync(Stand.Portal + $"Test/SetAppVersion?version={version}&url={Uri.EscapeDataString(url)}", null).Result.EnsureSuccessStatusCode();
        }

        [Fact]
        public void Logs_AreWrittenLocallySentToThePortalAndUploadedOnceADay()
        {
            string temp = Path.Combine(Path.GetTempPath(), "Torneria");
            // A fresh GUID makes the entry unique, so an entry from an earlier run cannot satisfy
            // the checks.
            string marker = "test log " + Guid.NewGuid();

            new ServerClient().SetLog(Functions.Enums.LogType.Success, marker);

            MainWindow.WaitFor(() => File.ReadAllText(Path.Combine(temp, "local.log")).Contains(marker));
            MainWindow.WaitFor(() =>
            {
                JArray logs = null;
                // Wait blocks until the request is done, and the onData callback has then filled
                // logs.
                new ServerClient().ServerReq("GetLogs", onData: o => logs = (JArray)o.data).Wait();
                // The portal is expected to store a Success entry with TypeId 3.
                return logs.Any(l => (string)l["Content"] == marker && (int)l["TypeId"] == 3);
            });

            string uploads = Path.Combine(Environment.GetEnvironmentVariable("SYBEFEN_STUBS") ?? "/tmp/sybefen-stubs", "logfiles", "demo");
            // Backdating the last check date makes the once-a-day upload due on the next
            // CheckAppUpdate call.
            MainWindow.Sql.ExecuteNonQueryAsync("UPDATE Settings SET CheckAppUpdate='2000-01-01 00:00:00' WHERE Id=1").Wait();
            _main.Call("CheckAppUpdate");

            Assert.Contains(Directory.GetFiles(uploads, "*local.log"), f => File.ReadAllText(f).Contains(marker));
            // The run must move the stored date to today.
            Assert.True(MainWindow.Sql.CheckIfExists($"SELECT COUNT(*) FROM Settings WHERE Id=1 AND CheckAppUpdate>='{DateTime.Today:yyyy-MM-dd}'"));
        }

        [Fact]
        public void Start_ClosesTheOtherRunningCopy()
        {
            // Run through a copy of the Mono runtime named after the program, as stubs/start.sh does,
            // and left detached by a shell that exits at once, as a desktop launcher leaves it.
            string launcher = Path.Combine(_main.Root, "SybeFen");
            Directory.CreateDirectory(_main.Root);
            // Copying the runtime under the name SybeFen lets GetProcessesByName find the
            // program's processes by that name.
            Process.Start("cp", $"/usr/bin/mono-sgen {launcher}").WaitForExit();
            var start = new ProcessStartInfo("sh", $"-c '\"{launcher}\" \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SybeFen.exe")}\" &'") { UseShellExecute = false };
            // Without a saved token the copies wait at the sign-in window; their logs go to the
            // test's own folder.
            start.EnvironmentVariables["HOME"] = start.EnvironmentVariables["TMPDIR"] = _main.Root;
            try
            {
                Process.Start(start).WaitForExit();
                // The first copy gets fifteen seconds to start; Single throws unless exactly one
                // SybeFen process runs.
                Thread.Sleep(15_000);
                Process first = Process.GetProcessesByName("SybeFen").Single();

                Process.Start(start).WaitForExit();

                // The second copy is expected to close the first.
                MainWindow.WaitFor(() => first.HasExited);
                Thread.Sleep(5_000);
                // The one process left must be the new copy.
                Assert.NotEqual(first.Id, Process.GetProcessesByName("SybeFen").Single().Id);
                string log = File.ReadAllText(Path.Combine(_main.Root, "Torneria", "Program.log"));
                // Splitting on the marker and subtracting one counts its occurrences in
                // Program.log; between one and three are allowed.
                Assert.InRange(log.Split(new[] { "Kapatılmaya" }, StringSplitOptions.None).Length - 1, 1, 3);
            }
            finally
            {
                // Any copy still running is killed so no process outlives the test.
                foreach (var process in Process.GetProcessesByName("SybeFen"))
                    process.Kill();
            }
        }
    }
}

/*
 * Main window of a backup client that keeps its local SQLite records in step with a server. On
 * load it fetches user settings, requests backup data, then starts background loops: a ping every
 * 5 seconds that updates the window, and timed loops that send file lists or queued version
 * records to the server and update local file statuses once the server agrees.
 * `FolderSettingsSave` feeds the shared `_updateVersionFiles` queue when a folder stops being
 * versioned, and the 10-minute loop drains it. The two fetch helpers page through server results
 * 500 at a time and retry each page with a doubling delay.
 */
using FluentFTP;
using FluentFTP.Exceptions;
using FluentFTP.Logging;
using FluentFTP.Rules;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Windows.Forms;
using SybeFen.Functions;
using SybeFen.Functions.Enums;
using SybeFen.Functions.SQLite;
using SybeFen.Models;
using SybeFen.Models.Dtos;
using SybeFen.Models.Local;

namespace SybeFen
{
    public partial class CloudService : Form
    {
        private readonly NameValueCollection _params = new NameValueCollection();
        private readonly List<BaseData> _backFolderPaths = new List<BaseData>();
        private readonly List<BaseData> _backTrashPaths = new List<BaseData>();
        private bool _isLogin;
        private List<Watcher> LocalWatchers = new List<Watcher>();
        private object _folderFileData;
        private bool _isBackupWork;
        private bool _isSubControl;
        private DateTime _subFileWorkTime;
        private DateTime _getBackupTime;
        private bool _isGetBackup;
        private bool _networkStatus;
        private long _checkFiles;
        private long _checkedFiles;
        private bool _checkDbToFtp = true;
        private string _checkedFolder = "";
        private string _defaultDownloadPath;
        /// <summary>
        /// Static and filled only at the end of `CloudService_Load`, from the deserialized result
        /// of `BaseEncHelper.Decode()`, after the background threads have already started.
        /// </summary>
        private static Token _token;
        private bool _rControl2;
        private static System.Threading.Timer _timer;
        /// <summary>
        /// Start of the ten-minute window that `GetRemainingTimer` counts down from.
        /// </summary>
        private static DateTime _timerStartedAt;
        /// <summary>
        /// These three fields hold the loops started by `CheckBackedupFile`,
        /// `CheckUnMarkDeleteFile` and `CheckUpdateVersionFile`. The loops are background threads,
        /// so they do not keep the process alive after the form closes.
        /// </summary>
        private static Thread _backedupFileServerSend;
        private static Thread _unMarkDeleteFileServerSend;
        private static Thread _updateVersionFileServerSend;
        /// <summary>
        /// Written by `SetInternetStatus` and read by `CheckInternetStatus`, both under
        /// `_internetStatusLock`. It is also volatile, so a read made without the lock still sees
        /// the latest write.
        /// </summary>
        private volatile bool _isInternetAvailable = false;
        private readonly object _internetStatusLock = new object();

        private NotifyIcon minCloud;
        private FolderBrowserDialog selectFolder;
        private BackgroundWorker bgSubFileWork;
        private ColumnHeader columnFolderName;
        private ColumnHeader columnFolderPath;
        private ColumnHeader columnBackup;
        private ColumnHeader columnBackupDate;
        private ToolStrip toolStrip1;
        private ToolStripButton tsBtnFolderAdd;
        private ImageList imgListFolder;
        private ToolStripButton tsBtnBack;
        private Panel panel1;
        private ContextMenuStrip listItemCtxMenu;
        private ToolStripMenuItem lvCtxMenuItemSil;
        private ToolStripMenuItem lvCtxMenuItemAyar;
        private ToolStripMenuItem lvCtxMenuItemYenile;
        private Label lbl_DirNameTitle;
        private Label lbl_DirName;
        private Label lbl_DirSize;
        private Label lbl_DirSizeTitle;
        private Label lbl_DirPath;
        private Label lbl_DirPathTitle;
        private System.Windows.Forms.Timer timer_BackupService;
        private ToolStripMenuItem lvCtxMenuItemBackup;
        private ProgressBar progressFtpBackup;
        private Label lblproc1;
        private Label lbl_LastBackup;
        private Label lbl_LastBackupTitle;
        private BackgroundWorker bgwFileFolderControl;
        private BackgroundWorker bgwFilesControl;
        private ToolStripMenuItem lvCtxMenuItemDownload;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private ListView listViewFolders;
        private ListView listViewFolderTrash;
        private ContextMenuStrip listTrashCtxMenu;
        private ToolStripMenuItem trashBtnRestore;
        private Label lblproc2;
        private ToolStripMenuItem trashBtnDownload;
        private Label lbl_TrashLastDateTitle;
        private Label lbl_TrashLastDate;
        private ToolStripButton tsBtnFileAdd;
        private ToolStripMenuItem trashBtnRestoreAndDownload;
        private ToolStripMenuItem lvCtxMenuItemOpenFolder;
        private OpenFileDialog selectFile;
        private ToolStripDropDownButton tsBtnDropDownSettings;
        private ContextMenuStrip ctxTsMenu;
        private ToolStripMenuItem ctxMenuLogout;
        private ToolStripMenuItem ctxMenuGeneralSettings;
        private ToolStripButton tsBtnRefresh;
        private TabPage tabPage3;
        private ListView listViewActions;
        private ImageList imageListActions;
        private ColumnHeader clmIcon;
        private ColumnHeader clmType;
        private ColumnHeader clmContent;
        private ColumnHeader clmDate;
        private System.Windows.Forms.Timer timer_MainControl;
        private Label lbl_loading;
        private PictureBox pictureBox1;
        private Label label1;
        private ToolStripMenuItem lvCtxMenuItemVersioned;
        private ToolStripMenuItem trashBtnRemoveCompletely;
        private Label lbl_timerRemaining;

        public CloudService()
        {
            InitializeComponent();
        }
        /// <summary>
        /// A call with no arguments binds to the parameterless constructor above, so
        /// `_refreshControl` is only set when a bool is passed explicitly. It is stored before
        /// `InitializeComponent` runs.
        /// </summary>
        public CloudService(bool refreshData = false)
        {
            _refreshControl = refreshData;
            InitializeComponent();
        }
        private string GetRemainingTimer()
        {
            // Worked example: if the timer started 3 min 20 s ago, remaining is 6:40 and the
            // result is "06:40". Once ten minutes have passed, remaining is negative, its minute
            // and second components are negative, and both are clamped to 0, giving "00:00".
            TimeSpan elapsed = DateTime.Now - _timerStartedAt;
            TimeSpan remaining = TimeSpan.FromMinutes(10) - elapsed;

            int minutes = remaining.Minutes > 0 ? remaining.Minutes : 0;
            int seconds = remaining.Seconds > 0 ? remaining.Seconds : 0;

            return string.Format("{0:D2}:{1:D2}", minutes, seconds);
        }
        private void CheckUpdateVersionFile()
        {
            // Every 10 minutes the loop sends the whole queue to "VersionFileUpdate". The blocking
            // sleep comes before the first check, so nothing is sent during the first ten minutes.
            _updateVersionFileServerSend = new Thread(async () =>
            {
                while (true)
                {
                    Thread.Sleep(TimeSpan.FromMinutes(10));
                    // An empty queue skips the request entirely.
                    if (!_updateVersionFiles.Any())
                        continue;

                    // Items queued while the request is awaited are not in this batch, so only the
                    // sent count is removed.
                    int sentCount = _updateVersionFiles.Count;
                    var response = await Client.ServerReq("VersionFileUpdate", _updateVersionFiles);
                    // On a false response the queue is left as it is, and the same records are
                    // sent again at the next tick along with any new ones.
                    if (response)
                    {
                        _updateVersionFiles.RemoveRange(0, sentCount);
                    }
                }
            })
            {
                IsBackground = true
            };
            _updateVersionFileServerSend.Start();
        }
        private void CheckUnMarkDeleteFile()
        {
            _unMarkDeleteFileServerSend = new Thread(async () =>
            {
                while (true)
                {
                    Thread.Sleep(TimeSpan.FromMinutes(5));
                    // Every 5 minutes, files in `WaitingDeleted` status are sent for confirmation.
                    // The list is sent even when it is empty.
                    var files = _localSql.SelectFiles(FileStatus.WaitingDeleted, true);
                    // A response that does not parse as a bool counts the same as false, so the
                    // files keep their status and are sent again five minutes later.
                    var isConfirmedDeleted = (await Client.ServerReq("UnMarkDeleteFileConfirm", files)).TryParseBool(out var confirmed) && confirmed;
                    if (isConfirmedDeleted)
                    {
                        // Once confirmed, every selected file is moved to `FileStatus.Last` in one
                        // update.
                        _localSql.UpdateFileStatuses(files.Select(_ => _.Id).ToList(), FileStatus.Last, true);
                    }
                }
            })
            {
                IsBackground = true
            };
            _unMarkDeleteFileServerSend.Start();
        }
        private void CheckBackedupFile()
        {
            _backedupFileServerSend = new Thread(async () =>
            {
                while (true)
                {
                    Thread.Sleep(TimeSpan.FromMinutes(5));
                    // Files in `Backuped` status are checked against the server every 5 minutes.
                    // An empty selection skips the request.
                    var files = _localSql.SelectFiles(FileStatus.Backuped);
                    if (files.Count <= 0)
                        continue;

                    // Only a response that parses to true moves the whole batch to `Last`.
                    // Anything else leaves the batch to be sent again on the next cycle.
                    var isFileServerless = (await Client.ServerReq("CheckFilesServerless", files)).TryParseBool(out var accepted) && accepted;
                    if (isFileServerless)
                    {
                        _localSql.UpdateFileStatuses(files.Select(_ => _.Id).ToList(), FileStatus.Last, true);
                    }
                }
            })
            {
                IsBackground = true
            };
            _backedupFileServerSend.Start();
        }
        private void CheckForInternetConnection()
        {
            Thread internetCheckThread = new Thread(() =>
            {
                while (true)
                {
                    // The ping can block for up to its 1000 ms timeout, so one cycle takes roughly
                    // 5 to 6 seconds.
                    bool currentStatus = IsInternetAvailable();
                    SetInternetStatus(currentStatus);
                    Thread.Sleep(5000);
                }
            })
            {
                IsBackground = true
            };
            internetCheckThread.Start();
        }
        private void TimerRemainingShow()
        {
            Thread timerThread = new Thread(() =>
            {
                while (true)
                {
                    // `GetRemainingTimer` is evaluated on this worker thread, and only the label
                    // assignment is marshalled to the UI thread. `BeginInvoke` does not wait, so
                    // the loop keeps its one-second pace even when the UI is busy.
                    this.BeginInvoke(new Action<string>(value => lbl_timerRemaining.Text = value ?? ""), GetRemainingTimer());
                    Thread.Sleep(1000);
                }
            })
            {
                IsBackground = true
            };
            timerThread.Start();
        }
        private bool IsInternetAvailable()
        {
            try
            {
                using (var ping = new System.Net.NetworkInformation.Ping())
                {
                    // The host comes from the "PingHost" app setting, with a 1000 ms timeout. A
                    // missing setting or a network error throws and ends in the catch below.
                    var reply = ping.Send(System.Configuration.ConfigurationManager.AppSettings["PingHost"], 1000);
                    // Statuses other than `Success`, such as `TimedOut`, fall through to return
                    // false.
                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                // Bir hata oluşursa interneti yok sayıyoruz
            }
            return false;
        }
        private void SetInternetStatus(bool status)
        {
            // `Invoke` is synchronous, so the lock is held until the UI callback finishes. A
            // `CheckInternetStatus` call made meanwhile waits for it.
            lock (_internetStatusLock)
            {
                // `Invoke` throws if the window handle is not yet created or has been disposed.
                // The empty catch drops that exception, so the status field is still updated even
                // when the UI update fails.
                try
                {
                    _isInternetAvailable = status;

                    // UI güncellemesi ana thread üzerinden yapılmalı
                    this.Invoke((MethodInvoker)(() =>
                    {
                        // `DisplayStorage` runs on every successful 5-second check, not only when
                        // the status changes. While offline, the versioned title set in
                        // `CloudService_Load` is replaced.
                        if (status)
                        {
                            DisplayStorage();
                        }
                        else
                        {
                            this.Text = "Bağlantı Yok - Bekleniyor...";
                        }
                    }));
                }
                catch (System.Exception ex)
                {
                }
            }
        }
        private bool CheckInternetStatus()
        {
            lock (_internetStatusLock)
            {
                return _isInternetAvailable;
            }
        }
        /// <summary>
        /// The order matters here. The settings request is started first, then backup data is
        /// requested, then the ping and sync loops and threads start. The token is deserialized
        /// only after those threads are running.
        /// </summary>
        private void CloudService_Load(object sender, EventArgs e)
        {
            ServerClient.ProgramTemp("Program Initializing");
            Text = $"SybeFen  v{Assembly.GetExecutingAssembly().GetName().Version}";
            // `BeginningControls` is async void and is not awaited. Its callback can therefore run
            // after `Show()` below and hide the window again.
            BeginningControls();
            GetBackupData(false, false, false);
            CheckForInternetConnection();
            CheckBackedupFile();
            CheckUpdateVersionFile();
            new Thread(MarkedOrDeleteBackedupFileSync) { IsBackground = true }.Start();
            new Thread(UnMarkDeleteFileSync) { IsBackground = true }.Start();
            new Thread(UpdateBackedupVersioningFilesSync) { IsBackground = true }.Start();
            ServerClient.ProgramTemp("Program Initialized");
            _token = JsonConvert.DeserializeObject<Token>(BaseEncHelper.Decode());
            WindowState = FormWindowState.Normal;
            Show();
        }
        private async void BeginningControls()
        {
            await Client.ServerReq("GetUserSettings", null, (data) =>
            {
                // `data` is dynamic. When `status` is false, both `_defaultDownloadPath` and the
                // window state stay as they were.
                if (!(bool)data.status)
                    return;

                _defaultDownloadPath = data.data.DefaultDownloadPath;
                var isRemoteControl = (bool)data.data.IsRemoteControl;

                if (!isRemoteControl)
                    return;

                // For remote-control users the window is minimized and hidden, so the app runs
                // without a visible form.
                WindowState = FormWindowState.Minimized;
                Hide();
            });
        }
        /// <summary>
        /// Only `backup.Id` is read from the argument. The stored row is reloaded, its five
        /// settings are overwritten, and it is saved back. Worked example: a folder stored as
        /// `WithVersion` and saved as `Only` first has its versioned files queued as deleted.
        /// Saving `WithVersion` over `WithVersion` queues nothing.
        /// </summary>
        public static void FolderSettingsSave(Backup backup, BackupTypes backupType, Periods period, DeletePeriodType deletePeriod, BackupWithExtension backupWithExtension, string extensions)
        {
            Backup localBackup = _localSql.FetchSingle<Backup>($"SELECT * FROM {nameof(Backup)} WHERE Id={backup.Id}");
            if (localBackup.BackupTypeId == BackupTypes.WithVersion && backupType == BackupTypes.Only)
                ThreadVersionControl(localBackup);

            localBackup.BackupTypeId = backupType;
            localBackup.BackupPeriodId = period;
            localBackup.DeletePeriodType = deletePeriod;
            localBackup.BackupWithExtension = backupWithExtension;
            localBackup.SelectedExtensions = extensions;

            _localSql.InsertOrUpdateData<Backup>(new List<Backup> { localBackup });
        }
        private static void ThreadVersionControl(Backup backup)
        {
            // The versioned records of this backup are selected by `RootId`. Each one is flagged
            // `IsDeleted` and appended to `_updateVersionFiles`, and nothing is written to SQLite
            // here. The flags reach the server only when the 10-minute loop in
            // `CheckUpdateVersionFile` sends them successfully.
            var versionedFiles =
                _localSql.ExecuteQueryAndFetchData<VersionedFileData>(
                    $"SELECT * FROM {nameof(VersionedFileData)} WHERE RootId={backup.Id}");
            foreach (var versionedFile in versionedFiles)
            {
                versionedFile.IsDeleted = true;
                _updateVersionFiles.Add(versionedFile);
            }
        }

        private async Task FetchDataAsync<T>(string endpoint, Func<JObject, T> converter, int totalCount, List<T> collection)
        {
            // Pages are requested at skip 0, 500, 1000 and so on while skip is below `totalCount`.
            // For 1200 that is three requests (0, 500, 1000), and for 0 there are none. Each
            // page's results are appended to `collection` by the callback.
            for (int skip = 0; skip < totalCount; skip += 500)
            {
                int retryCount = 0;
                // The delay is declared inside the page loop, so each page starts again at 5
                // seconds.
                int waitTimeInSeconds = 5; // Başlangıç bekleme süresi (saniye)
                bool success = false;

                // The same page is retried until it succeeds, waiting 5, 10, 20, 40 seconds and so
                // on. The later pages are not requested until then.
                while (!success)
                {
                    try
                    {
                        var param = new NameValueCollection { { "skip", skip.ToString() } };
                        var requestSuccess = await Client.ServerReq(endpoint, param.ToFormUrlEncodedContent(), (data) =>
                        {
                            collection.AddRange(((JArray)data["backup"]).ToObject<List<T>>());
                        });
                        // A request that returns false is retried like an exception.
                        if (requestSuccess) { success = true; }
                        else
                        {
                            await Task.Delay(waitTimeInSeconds * 1000);
                            waitTimeInSeconds *= 2;
                        }
                    }
                    catch (Exception ex)
                    {
                        retryCount++;
                        await Task.Delay(waitTimeInSeconds * 1000); // backoff
                        waitTimeInSeconds *= 2; // backoff
                    }
                }
            }
        }
        private async Task FetchDataAndSaveAsync<T>(string endpoint, Func<JObject, T> converter, int totalCount) where T : Base
        {
            // Paging and retry work the same way as in `FetchDataAsync`, with a false result or
            // any exception leading to a doubled wait.
            for (int skip = 0; skip < totalCount; skip += 500)
            {
                int waitTimeInSeconds = 5; // Başlangıç bekleme süresi (saniye)
                bool success = false;

                while (!success)
                {
                    try
                    {
                        var param = new NameValueCollection { { "skip", skip.ToString() } };
                        var requestSuccess = await Client.ServerReq(endpoint, param.ToFormUrlEncodedContent(), (data) =>
                        {
                            // Each page is converted item by item with `converter`. The resulting
                            // list is handed to `_localSql.RemoveAllAndInsert` inside the
                            // callback, once per page.
                            var items = ((JArray)data["backup"]).Select(obj => converter((JObject)obj)).ToList();
                            _localSql.RemoveAllAndInsert(items);
                        });
                        if (requestSuccess) { success = true; }
                        else
                        {
                            await Task.Delay(waitTimeInSeconds * 1000);
                            waitTimeInSeconds *= 2;
                        }
                    }
                    catch
                    {
                        await Task.Delay(waitTimeInSeconds * 1000);
                        waitTimeInSeconds *= 2;
                    }
                }
            }
        }
    }
}

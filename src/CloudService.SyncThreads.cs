/*
 * Keeps static state shared by the form's background work: a server client, a local SQLite store
 * registered for four record types, FTP helpers and in-memory lists of pending file changes. Three
 * endless loops each take a snapshot of one pending list every 30 seconds, clear it and pass the
 * snapshot to a fetch method. AddData turns a JSON payload's "data" array into records and upserts
 * them into the local store. DownloadFilesFromFtp reuses one FTP connection for a batch of
 * downloads and shows each transfer's progress on the form's labels and bar. Both AddData and the
 * download loop add to the shared _checkedFiles counter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using FluentFTP;
using Newtonsoft.Json.Linq;
using SybeFen.Functions;
using SybeFen.Functions.SQLite;
using SybeFen.Models;
using SybeFen.Models.Dtos;
using SybeFen.Models.Local;

namespace SybeFen
{
    public partial class CloudService : Form
    {
        #region Definitions

        private static readonly ServerClient Client = new ServerClient();
        /// <summary>
        /// The local store is built with the Backup, SubFile, VersionedFileData and Settings types,
        /// so generic upserts such as the one in AddData are meant for those record types.
        /// </summary>
        private static readonly SqLite _localSql = new SqLite(new Type[]
        {
            typeof(Backup),
            typeof(SubFile),
            typeof(VersionedFileData),
            typeof(Settings)
        });
        private static readonly Dictionary<string, FileSystemWatcher> Watchers = new Dictionary<string, FileSystemWatcher>();
        private static readonly FtpHelper FtpConnection = new FtpHelper();
        private static readonly object fileWatcherLock = new object();
        private static bool _refreshControl = true;

        public static List<Backup> AllBackupData = new List<Backup>();
        public static List<SubFile> AllFileData = new List<SubFile>();
        private static List<Log> _allLogData = new List<Log>();
        public static List<VersionedFileData> AllVsFileData = new List<VersionedFileData>();
        private static List<SubFile> _backedupFiles = new List<SubFile>();
        private static List<SubFile> _unMarkDeleteFiles = new List<SubFile>();
        private static List<VersionedFileData> _updateVersionFiles = new List<VersionedFileData>();
        /// <summary>
        /// A single permit lets only one caller hold this semaphore at a time.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        #endregion

        #region Functions

        #region Core
        private void AddData<T>(object o) where T : Base
        {
            try
            {
                // The payload is read dynamically: a missing "data" key or a value that is not a
                // JArray throws, and the catch below logs it instead of passing it on.
                var records = ((JArray)((dynamic)o)["data"]).ToObject<List<T>>();
                if (records != null && records.Any())
                {
                    // Only non-empty lists are written, and the counter grows by the record count,
                    // so a payload with 5 records adds 5 to _checkedFiles.
                    _localSql.InsertOrUpdateData(records);
                    _checkedFiles += records.Count;
                }
            }
            catch (Exception e)
            {
                // The message text comes from Helper.GetExceptionInner, and the final argument is
                // passed as true.
                Client.SetLog(Enums.LogType.Error, "Veri eklemede hata olustu! (" + Helper.GetExceptionInner(e) + ")", true);
            }
        }
        #endregion

        #region Synch With Local Base

        private async void MarkedOrDeleteBackedupFileSync()
        {
            while (true)
            {
                // The null-conditional check lets a null list count as empty.
                if (_backedupFiles?.Count > 0)
                {
                    var list = new List<SubFile>();
                    // The pending items are copied and the shared list is cleared before the
                    // await, so items queued while the fetch runs wait for the next pass.
                    list.AddRange(_backedupFiles);
                    _backedupFiles.Clear();

                    await FetchBackedupUpdateFileData(list);
                    Debug.WriteLine($"Yedeklenmis dosya: {list.Count}");
                    list = null;
                }
                else
                {
                    Debug.WriteLine($"Yedeklenmis dosya yok");
                }

                // Pauses for 30 seconds whether or not a batch was sent, so each pass runs at
                // least 30 seconds after the previous one.
                Thread.Sleep(30_000);
            }
        }
        private async void UnMarkDeleteFileSync()
        {
            while (true)
            {
                if (_unMarkDeleteFiles?.Count > 0)
                {
                    var list = new List<SubFile>();
                    list.AddRange(_unMarkDeleteFiles);
                    // Same snapshot-then-clear step as the backed-up loop, applied to the
                    // unmark-delete queue.
                    _unMarkDeleteFiles.Clear();

                    await FetchUnMarkDeleteUpdateFileData(list);
                    Debug.WriteLine($"UnMark Delete dosya: {list.Count}");
                    list = null;
                }
                else
                {
                    Debug.WriteLine($"UnMark Delete dosya yok");
                }
                Thread.Sleep(30_000);
            }
        }
        private async void UpdateBackedupVersioningFilesSync()
        {
            while (true)
            {
                if (_updateVersionFiles?.Count > 0)
                {
                    var list = new List<VersionedFileData>();
                    list.AddRange(_updateVersionFiles);
                    // Same snapshot-then-clear step, applied to the version-update queue.
                    _updateVersionFiles.Clear();
                    await FetchUpdateVersionFileData(list);
                    Debug.WriteLine($"Update Version dosya: {list.Count}");
                    list = null;
                }
                else
                {
                    Debug.WriteLine($"Update Version dosya yok");
                }
                Thread.Sleep(30_000);
            }
        }
        #endregion

        #region Download
        private async Task<int> DownloadFilesFromFtp(List<DownloadData> items, FtpLocalExists ftpLocalExists, CancellationToken token)
        {
            int downloadedCount = 0;
            // Tek bir FTP istemcisi oluştur
            using (var ftp = new AsyncFtpClient())
            {
                Functions.Ftp.FtpConfig.ConfigureConnection(ftp);
                // One connection serves the whole batch instead of reconnecting for each file, and
                // the token can cancel the connect.
                await ftp.Connect(token);

                foreach (var item in items)
                {
                    // An item outside the default download path is skipped when its save file
                    // already exists. It still counts as checked. Items under the default path
                    // always go to Download, and ftpLocalExists then decides what happens to an
                    // existing file.
                    if (!item.FolderPath.StartsWith(_defaultDownloadPath))
                    {
                        if (File.Exists(item.SavePath))
                        {
                            _checkedFiles++;
                            continue;
                        }
                    }
                    // The target folder is created on demand before the transfer writes into it.
                    if (!Directory.Exists(item.FolderPath))
                        Directory.CreateDirectory(item.FolderPath);

                    var progressHandler = new Progress<FtpProgress>(p =>
                    {
                        // A finished transfer (the percentage truncated to 100) resets the labels
                        // and bar to their idle state instead of showing live figures.
                        if((int)p.Progress == 100)
                        {
                            lblproc1.Invoke(new MethodInvoker(() => lblproc1.Text = "/__________ --> /__________"));
                            lblproc2.Invoke(new MethodInvoker(() => lblproc2.Text = "00 MB - 00 MB/s - --:--:--"));
                            this.BeginInvoke(new Action<int>(value => progressFtpBackup.Value = value), 0);
                        }
                        else
                        {
                            lblproc1.Invoke(new MethodInvoker(() => lblproc1.Text = $"{p.RemotePath} --> {p.LocalPath}"));
                            // The size shown is the item's full size, not the bytes transferred so
                            // far.
                            lblproc2.Invoke(new MethodInvoker(() => lblproc2.Text = $"{Helper.FormatBytes(item.Size)} - {p.TransferSpeedToString()} - {p.ETA}"));
                            // The percentage is truncated to an int before it is set on the
                            // progress bar; an unknown progress (-1) shows as 0.
                            this.BeginInvoke(new Action<int>(value => progressFtpBackup.Value = value), Math.Max((int)p.Progress, 0));
                        }
                    });

                    // Dosyayı indir
                    bool downloaded = await FtpConnection.Download(item.SavePath ?? "", item.RemotePath, progressHandler, ftp, ftpLocalExists, token);
                    // Only successful downloads are returned, but every item counts as checked.
                    // For example, with 3 items where one is skipped and one fails, the method
                    // returns 1 while _checkedFiles grows by 3.
                    if (downloaded) downloadedCount++;
                    _checkedFiles++;
                }
            }
            return downloadedCount;
        }
        #endregion

        #endregion
    }
}

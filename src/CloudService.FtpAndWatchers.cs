/*
 * Deletes and downloads backed-up data over FTP, fills the trash view's details panel and context
 * menu, drives the status timer, and checks and shows storage use against the service package
 * limit. FtpDelete and FtpDownload write progress into _checkedFolder, _checkFiles and
 * _checkedFiles. timer_MainControl_Tick reads those fields each tick, along with the _isBackupWork
 * and _isSubControl busy flags. _isSubControl also serves as a lock: FtpDownload and the trash
 * context menu refuse work while it is set. The obsolete watcher handlers keep the in-memory
 * AllBackupData and AllFileData lists in step with the server when local files change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using FluentFTP;

using Newtonsoft.Json.Linq;

using SybeFen.Functions;
using SybeFen.Functions.Ftp;
using SybeFen.Functions.SQLite;
using SybeFen.Functions.SQLite.Enums;
using SybeFen.Models;
using SybeFen.Models.Dtos;
using SybeFen.Models.Local;

namespace SybeFen
{
    public partial class CloudService : Form
    {
        /// <summary>
        /// Uses one FTP connection for the whole list, counts only the deletions that succeed, and
        /// reports those to the server. Nothing runs when Client.IsWorkedFtp returns false. An item
        /// whose type matches none of the four cases is neither deleted nor reported.
        /// </summary>
        private async Task FtpDelete(List<DeleteData> deleteDatas, CancellationToken token = default)
        {
            if (await Client.IsWorkedFtp())
            {
                // deleteCount and _checkedFiles rise together on each success. deleteCount alone
                // decides whether a log entry is written.
                int deleteCount = 0;

                // The main timer shows the busy picture while this flag is set. It is cleared in
                // the finally below, also when the connect or a call throws.
                _isBackupWork = true;

                try
                {
                using (var conn = new AsyncFtpClient())
                {
                    // The connection is configured before Connect, so the settings apply to this
                    // session.
                    FtpConfig.ConfigureConnection(conn);
                    await conn.Connect(token);
                    // Only Id and type are copied into the report, not the path. The list holds
                    // successful items only.
                    List<DeleteData> sendDatas = new List<DeleteData>();

                    // _checkFiles is the total and _checkedFiles counts successes only. If 2 of 5
                    // items fail, the timer label stops at "3/5".
                    _checkedFolder = "Veriler siliniyor...";
                    _checkFiles = deleteDatas.Count;
                    _checkedFiles = 0;
                    foreach (DeleteData data in deleteDatas)
                        switch (data.DeleteDataType)
                        {
                            case Enums.DeleteDataType.BackupData:

                                // BackupData, SubFile and VersionFile all go through DeleteFile;
                                // only Folder goes through DeleteDirectory.
                                if (await FtpConnection.DeleteFile(data.DeletePath, conn, token))
                                {
                                    deleteCount++;
                                    _checkedFiles++;
                                    sendDatas.Add(new DeleteData { Id = data.Id, DeleteDataType = data.DeleteDataType });
                                }
                                break;
                            case Enums.DeleteDataType.Folder:
                                if (await FtpConnection.DeleteDirectory(data.DeletePath, conn, token))
                                {
                                    deleteCount++;
                                    _checkedFiles++;
                                    sendDatas.Add(new DeleteData { Id = data.Id, DeleteDataType = data.DeleteDataType });
                                }
                                break;
                            case Enums.DeleteDataType.SubFile:
                                if (await FtpConnection.DeleteFile(data.DeletePath, conn, token))
                                {
                                    deleteCount++;
                                    _checkedFiles++;
                                    sendDatas.Add(new DeleteData { Id = data.Id, DeleteDataType = data.DeleteDataType });
                                }
                                break;
                            case Enums.DeleteDataType.VersionFile:
                                if (await FtpConnection.DeleteFile(data.DeletePath, conn, token))
                                {
                                    deleteCount++;
                                    _checkedFiles++;
                                    sendDatas.Add(new DeleteData { Id = data.Id, DeleteDataType = data.DeleteDataType });
                                }
                                break;
                        }

                    // With _checkFiles at 0, the timer label shows the text alone, without a
                    // count.
                    _checkedFolder = "Taranıyor...";
                    _checkFiles = 0;
                    _checkedFiles = 0;
                    // Called even when nothing succeeded, in which case it gets an empty list.
                    await FetchSuccessDeleteData(sendDatas);
                }

                // Example: 3 of 4 deletions succeed, so the log reads "3 Adet Data Silindi!" and
                // _refreshControl is raised.
                if (deleteCount > 0)
                {
                    _refreshControl = true;
                    Client.SetLog(Enums.LogType.Delete, $"{deleteCount} Adet Data Silindi!");
                }
                }
                finally
                {
                    _isBackupWork = false;
                }
            }
        }

        /// <summary>
        /// Runs DownloadFilesFromFtp on a pool thread and logs the number of files saved.
        /// _isSubControl keeps a second download, and the trash menu actions, out until this one
        /// ends.
        /// </summary>
        private async Task FtpDownload(List<DownloadData> items, FtpLocalExists ftpLocalExists = default,
            CancellationToken token = default)
        {
            // If a download is already running, the call returns at once without touching the
            // progress fields. The flag is cleared at the end, after the catch, so an exception
            // still releases it.
            if (_isSubControl) return;
            _isSubControl = true;

            // Progress is set before the FTP check. The timer shows it with a count such as "0/12"
            // straight away.
            _checkedFolder = "indiriliyor...";
            _checkFiles = items.Count;
            _checkedFiles = 0;

            try
            {
                // When IsWorkedFtp returns false, a notice says another operation is in progress,
                // shown for 2 * 1000 = 2000 ms.
                if (await Client.IsWorkedFtp())
                {
                    int fCount = 0;

                    // The lambda writes fCount. The value is read only after the task has been
                    // awaited.
                    Task task = Task.Run(async () =>
                    {
                        fCount = await DownloadFilesFromFtp(items, ftpLocalExists, token);
                    }, token);

                    await Task.WhenAll(task);

                    // Nothing is logged when no file was saved.
                    if (fCount != 0) Client.SetLog(Enums.LogType.Download, $"{fCount} Adet Dosya Kaydedildi!");



                    // Resets the progress labels and bar to their idle placeholders once the
                    // transfer has finished.
                    lblproc1.Text = @"/__________ --> /__________";
                    lblproc2.Text = "00 MB - 00 MB/s - --:--:--";
                    progressFtpBackup.Value = 0;
                    await Task.Delay(25);
                }
                else
                {
                    NotifyInfo("SybeFen", "Devam eden işleminiz var!",
                        "Lütfen işlem bitince tekrar deneyiniz...", 2 * 1000);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged but not rethrown, so the cleanup below still runs.
                Helper.WriteCatchLog(e, "FtpDownload");
            }


            // Clearing these fields makes the next timer tick show an empty label.
            _checkedFolder = "";
            _checkFiles = 0;
            _checkedFiles = 0;
            _isSubControl = false;
        }

        /// <summary>
        /// Fills the details panel for the selected trash entry from the local SQLite data. Folder
        /// details are read from Backup and file details from SubFile.
        /// </summary>
        private void listViewFolderTrash_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                lbl_TrashLastDateTitle.Visible = true;
                lbl_TrashLastDate.Visible = true;
                if (listViewFolderTrash.SelectedItems.Count != 0)
                {
                    var data = (BaseData)listViewFolderTrash.SelectedItems[0].Tag;
                    // The folder branch runs for a directory entry, and for any entry while the
                    // view is at the trash root (_backTrashPaths empty).
                    if (data.CheckDirectory || !_backTrashPaths.Any())
                    {
                        // Single quotes in the path are doubled so the SQL string literal stays
                        // intact. The row must match both Path and Id.
                        Backup backup = _localSql.FetchSingle<Backup>(
                            $"SELECT * FROM {nameof(Backup)} WHERE Path='{data.Path?.Replace("'", "''")}' and Id={data.Id} LIMIT 1");
                        long fileSize = _localSql.GetSumOfSize(
                            $"SELECT SUM(Size) FROM {nameof(SubFile)} WHERE FolderId={data.Id}");

                        // The stored LastBackup is shown three hours later than stored. For
                        // example, 09:00 is displayed as 12:00, in invariant culture format.
                        lbl_LastBackup.Text = backup.IsBackedup
                            ? backup.LastBackup.AddHours(3).ToString(CultureInfo.InvariantCulture)
                            : "Yedeklenmedi";
                        lbl_TrashLastDate.Text =
                            backup.CompletelyRemoved ? $"{backup.CompletelyRemovedDate}" : "Tamamen Silinmedi!";
                        lbl_DirName.Text = backup.Name;
                        lbl_DirPath.Text = backup.Path;
                        // An archive-flagged backup shows its own Size. Any other entry shows the
                        // sum of SubFile sizes under its Id; files of 100 and 200 bytes give 300
                        // bytes, formatted.
                        lbl_DirSize.Text = Helper.FormatBytes(backup.CheckArchive ? backup.Size : fileSize);
                    }
                    else if (!data.CheckDirectory)
                    {
                        SubFile sub = _localSql.FetchSingle<SubFile>(
                            $"SELECT * FROM {nameof(SubFile)} WHERE Id={data.Id}");
                        // A file that no longer exists locally gets " [SİLİNDİ]" appended to its
                        // name.
                        string deletedSuffix = data.FileExists ? "" : " [SİLİNDİ]";
                        lbl_LastBackup.Text = sub.IsBackedup
                            ? sub.LastBackup.AddHours(3).ToString(CultureInfo.InvariantCulture)
                            : "Yedeklenmedi";
                        lbl_TrashLastDate.Text =
                            sub.CompletelyRemoved ? $"{sub.CompletelyRemovedDate}" : "Tamamen Silinmedi!";
                        lbl_DirName.Text = sub.Name + deletedSuffix;
                        lbl_DirPath.Text = sub.Path;
                        lbl_DirSize.Text = Helper.FormatBytes(sub.Size);
                    }
                }
                else
                {
                    // With nothing selected, every field shows asterisks.
                    lbl_TrashLastDate.Text = @"***********";
                    lbl_DirSize.Text = @"***********";
                    lbl_DirName.Text = @"***********";
                    lbl_DirPath.Text = @"***********";
                    lbl_LastBackup.Text = @"***********";
                }
            }
            catch (Exception)
            {
                // Any exception while reading or showing the record sends the view back through
                // RootList.
                RootList();
            }
        }

        /// <summary>
        /// Sets which trash actions are enabled when the menu opens. While _isSubControl is set,
        /// all four are disabled and their tooltips explain that work is in progress.
        /// </summary>
        private void listTrashCtxMenu_Opened(object sender, EventArgs e)
        {
            if (_isSubControl)
            {
                trashBtnDownload.Enabled = false;
                trashBtnRestore.Enabled = false;
                trashBtnRestoreAndDownload.Enabled = false;
                trashBtnRemoveCompletely.Enabled = false;

                trashBtnDownload.ToolTipText = @"Devam eden işlemler var! şuanda kullanılamaz";
                trashBtnRestore.ToolTipText = @"Devam eden işlemler var! şuanda kullanılamaz";
                trashBtnRestoreAndDownload.ToolTipText = @"Devam eden işlemler var! şuanda kullanılamaz";
                trashBtnRemoveCompletely.ToolTipText = @"Devam eden işlemler var! şuanda kullanılamaz";
            }
            else
            {
                // Restore is offered only at the trash root. Inside a subfolder both restore
                // actions stay disabled.
                if (_backTrashPaths.Any())
                {
                    trashBtnRestore.Enabled = false;
                    trashBtnRestoreAndDownload.Enabled = false;
                }
                else
                {
                    trashBtnRestore.Enabled = listViewFolderTrash.SelectedItems.Count > 0;
                    trashBtnRestoreAndDownload.Enabled = listViewFolderTrash.SelectedItems.Count > 0;
                }

                trashBtnDownload.Enabled = listViewFolderTrash.SelectedItems
                    .Count > 0;
                // The Count check comes first, so SelectedItems[0] is read only when something is
                // selected. An entry already marked CompletelyRemoved cannot be removed again.
                trashBtnRemoveCompletely.Enabled = listViewFolderTrash.SelectedItems.Count > 0
                                                   && !((BaseData)listViewFolderTrash.SelectedItems[0].Tag)
                                                       .CompletelyRemoved;
                trashBtnDownload.ToolTipText = @"Belirtilmiş indirilenler klasörüne kaydeder.";
                trashBtnRestore.ToolTipText = @"Orjinal dosyanın yoksa yerine var ise atlar.";
                trashBtnRestoreAndDownload.ToolTipText =
                    @"Orjinal dosyanın yoksa yerine var ise atlar. Ayriyeten belirtilen indirilenler klasörüne kaydeder.";
                trashBtnRemoveCompletely.ToolTipText = @"Yedekler Dahil 10 Gün Sonra Silinir.";
            }
        }

        /// <summary>
        /// Refreshes the busy picture, the progress label and the network status. Stopping first
        /// and starting at the end makes the next interval count from after Helper.NetworkStatus
        /// returns.
        /// </summary>
        private async void timer_MainControl_Tick(object sender, EventArgs e)
        {
            timer_MainControl.Stop();
            // The picture shows for either busy flag, but the label only for _isSubControl. During
            // FtpDelete the picture appears without label text.
            pictureBox1.Visible = _isSubControl || _isBackupWork;
            lbl_loading.Visible = _isSubControl;
            // Example: _checkFiles 5 and _checkedFiles 2 give "indiriliyor... 2/5". With
            // _checkFiles 0, only the folder text and a trailing space remain.
            string count = _checkFiles > 0 ? $"{_checkedFiles}/{_checkFiles}" : "";
            lbl_loading.Text = $"{_checkedFolder} {count}";

            _networkStatus = Helper.NetworkStatus();
            timer_MainControl.Start();
        }

        /// <summary>
        /// Returns false once the service has expired or usage has reached the limit. Otherwise it
        /// answers whether addSize more still fits.
        /// </summary>
        public static bool CheckStorage(long addSize = 0)
        {
            if (_token.Service.ExpiredDate <= DateTime.Now) return false;
            // Usage is computed lazily and cached in AuthData. A real usage of 0 is recomputed on
            // every call.
            if (AuthData.TotalDocumentStorageSize == 0) AuthData.TotalDocumentStorageSize = GetUsageStorage();
            long defined = _token.Service.ServicePackage.Limit;
            if (defined <= AuthData.TotalDocumentStorageSize)
                return false;
            // The fit test is strict. With limit 1000 and used 600, an addSize of 400 gives false
            // (1000 > 1000 fails) and 399 gives true. An addSize of 0 always passes this step.
            return addSize == 0 || defined > addSize + AuthData.TotalDocumentStorageSize;
        }

        /// <summary>
        /// Computes usage on the calling thread, then uses Invoke to set the window title on the UI
        /// thread. The title shows the version and "used/limit", both converted to the package's
        /// storage unit.
        /// </summary>
        private void DisplayStorage()
        {
            long size = GetUsageStorage();
            Invoke(new MethodInvoker(() =>
            {
                // Only the used amount is formatted with "F". The limit is printed as
                // ConvertStorageToBytes returns it.
                Text =
                    $@"SybeFen  v{Assembly.GetExecutingAssembly().GetName().Version} Depolama: {
                        Helper.ConvertStorageToBytes(size,
                            _token.Service.ServicePackage.StorageUnit, true):F}{Enums.StorageUnitHelper.MyShortToString(_token.Service.ServicePackage.StorageUnit)}/{
                        Helper.ConvertStorageToBytes(_token.Service.ServicePackage.Limit,
                            _token.Service.ServicePackage.StorageUnit, true)}{Enums.StorageUnitHelper.MyShortToString(_token.Service.ServicePackage.StorageUnit)}";
            }));
        }

        /// <summary>
        /// Sums three queries: backed-up Backup rows whose FileAttribute equals Archive exactly,
        /// backed-up SubFile rows, and moved VersionedFileData rows. Example: 500 + 300 + 200 gives
        /// 1000.
        /// </summary>
        private static long GetUsageStorage()
        {
            long totalSize = _localSql.GetSumOfSize(
                $@"SELECT SUM(Size) FROM {nameof(Backup)} WHERE FileAttribute={(int)FileAttributes.Archive} AND IsBackedup=1");
            totalSize += _localSql.GetSumOfSize("SELECT SUM(Size) FROM SubFile WHERE IsBackedup=1");
            totalSize += _localSql.GetSumOfSize("SELECT SUM(Size) FROM VersionedFileData WHERE IsMoved=1");
            return totalSize;
        }

        private long GetDefinedStorage() => _token.Service.ServicePackage.Limit;

        /// <summary>
        /// Sunucu ile iletişim kurar ve kullanıcıya ait indirilen dosyaların kaydedileceği yerin bilgisini alır.
        /// </summary>
        private async Task<string> GetUserSettings()
        {
            // _defaultDownloadPath is updated only when the response status is true. Otherwise the
            // method returns whatever the field already held.
            _ = await Client.ServerReq("GetUserSettings", null, o =>
            {
                if (!(bool)o.status) return;
                _defaultDownloadPath = (string)o.DefaultDownloadPath;
            });

            return _defaultDownloadPath;
        }

        /// <summary>
        /// With the error flag set to true, any call to this empty method fails to compile.
        /// </summary>
        [Obsolete("Function is deprecated", true)]
        private void FolderHierarchy(int folderId, DateTime lastBackup)
        {
        }

        [Obsolete("Function is deprecated", true)]
        private void CreateWatcherForFolder(string path, string filter = "*.*")
        {
            // Setting EnableRaisingEvents in the initializer starts raising events as soon as the
            // watcher is built.
            FileSystemWatcher watcher = new FileSystemWatcher
            {
                Path = path,
                NotifyFilter = NotifyFilters.DirectoryName
                               | NotifyFilters.Attributes
                               | NotifyFilters.Size
                               | NotifyFilters.CreationTime,
                Filter = filter,
                IncludeSubdirectories = true,
                EnableRaisingEvents = true
            };

            watcher.Changed += FileWatcherOnChanged;
            // Created events go to FileWatcherOnChanged, not to FileWatcherOnCreated.
            watcher.Created += FileWatcherOnChanged;
            watcher.Deleted += FileWatcherOnDeleted;
            watcher.Renamed += FileWatcherOnRenamed;
            watcher.Error += FileWatcherOnError;

            // Keeps the watcher in LocalWatchers together with its path and filter.
            LocalWatchers.Add(new Watcher { Path = path, Filter = filter, FileSystemWatcher = watcher });
        }

        /// <summary>
        /// Only writes the created path to the client log and the debug output.
        /// </summary>
        [Obsolete("Function is deprecated", true)]
        private async void FileWatcherOnCreated(object sender, FileSystemEventArgs e)
        {
            Client.SetLog(Enums.LogType.Info, "Dosya/Klasor Olusturuldu --> " + e.FullPath);
            Debug.WriteLine("Dosya/Klasör oluşturuldu: " + e.FullPath);
        }

        /// <summary>
        /// Reacts to a deleted path under a watched root. A deleted folder starts the old-data
        /// cleanups. A deleted file is reported to the server, then either moved to the trash in
        /// memory or dropped from the lists.
        /// </summary>
        [Obsolete("Function is deprecated", true)]
        private async void FileWatcherOnDeleted(object sender, FileSystemEventArgs e)
        {
            FileSystemWatcher watcher = (FileSystemWatcher)sender;
            string mainPath = watcher.Path;
            // Single throws unless exactly one backup has the watcher's path, compared without
            // case.
            Backup rootBackup =
                AllBackupData.Single(backup => backup.Path.Equals(mainPath, StringComparison.OrdinalIgnoreCase));
            // The folder match uses == (case-sensitive), while the file match below ignores case.
            // Deleting the watched root itself starts no cleanup.
            if (AllBackupData.Any(x => x.Path == e.FullPath))
            {
                if (rootBackup.Path != e.FullPath)
                {
                    _ = Task.Run(FolderOldDelete);
                    _ = Task.Run(FileOldDelete);
                }
            }
            else if (AllFileData.Any(x => x.Path.Equals(e.FullPath, StringComparison.OrdinalIgnoreCase)))
            {
                SubFile
                    file = AllFileData.Single(x => x.Path.Equals(e.FullPath, StringComparison.OrdinalIgnoreCase));
                FormUrlEncodedContent param = new NameValueCollection
                {
                    { "Path", file.Path },
                    { "Id", file.Id.ToString() }
                }.ToFormUrlEncodedContent();

                // Sends the file's Path and Id as form data. The callback is empty.
                _ = await Client.ServerReq("FileNotExists", param, _ =>
                {
                });
                // A backed-up file stays listed as deleted, with icon 5. When the root keeps
                // versions, all of its versions are marked deleted as well.
                if (file.IsBackedup)
                {
                    file.IsDeleted = true;
                    file.DeletionDate = DateTime.Now;
                    file.Icon = 5;
                    if (rootBackup.BackupTypeId == Enums.BackupTypes.WithVersion)
                        foreach (VersionedFileData versionedFileData in AllVsFileData
                            .Where(x => x.FileId == file.Id)) versionedFileData.IsDeleted = true;

                    Client.SetLog(Enums.LogType.Info, $"{file.Name} Çöp Kutusuna Taşındı!");
                }
                else
                {
                    // A file never backed up is removed. Its parent folder is removed too once no
                    // remaining file points to it.
                    Backup parentFolder = AllBackupData.SingleOrDefault(parent => parent.Id == file.FolderId);
                    AllFileData.Remove(file);

                    if (parentFolder != null)
                        if (AllFileData.All(x => x.FolderId != parentFolder.Id))
                            _ = AllBackupData.Remove(parentFolder);
                }
            }

            Debug.WriteLine("Dosya/Klasör silindi: " + e.FullPath);
        }

        /// <summary>
        /// Brings a changed folder and everything below it into the in-memory lists. Files and each
        /// subdirectory are handled by fire-and-forget tasks, so the log line at the end can be
        /// written before they finish.
        /// </summary>
        [Obsolete("Function is deprecated", true)]
        private async Task FileWatcherSubFolderControl(string path, Enums.BackupTypes backupTypes,
            WatcherChangeTypes changeType, bool isBackup = false)
        {
            if (!Directory.Exists(path)) return;
            Backup subFolder = AllBackupData.SingleOrDefault(sub => sub.Path.Equals(path));
            if (subFolder == null)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                // Single throws unless the parent directory's path is in AllBackupData exactly
                // once.
                Backup dirParentFolder =
                    AllBackupData.Single(parent => parent.Path.Equals(directoryInfo.Parent.FullName));

                NameValueCollection param = InfoHelper.DirectoryInfoToParam(directoryInfo);
                param.Add("parentFolder", dirParentFolder.Path);
                param.Add("LastBackup", Helper.DateCultureInfoTr(DateTime.Now));

                // For a new folder, the server's Backup record is added. With isBackup, it is
                // marked backed up only after the FTP directory is created.
                _ = Client.ServerReq("SubFolderExists", param.ToFormUrlEncodedContent(), async o =>
                {
                    subFolder = ((JObject)o.data).ToObject<Backup>();

                    AllBackupData.Add(subFolder);
                    if (isBackup)
                        if (await FtpConnection.CreateDirectory(subFolder.BackedupPath))
                        {
                            subFolder.IsBackedup = true;
                            subFolder.IsDeleted = false;
                            subFolder.CompletelyRemoved = false;
                            subFolder.CompletelyRemovedDate = null;
                            subFolder.Icon = (int)Enums.IconIndex.Default;
                            subFolder.LastBackup = DateTime.Now;
                        }
                }).Result;

                _ = Task.Run(() =>
                    FileWatcherSubFolderFilesControl(directoryInfo.GetFiles(), backupTypes, changeType, isBackup));
                foreach (DirectoryInfo subDirectory in directoryInfo.GetDirectories())
                    _ = Task.Run(() => FileWatcherSubFolderControl(subDirectory.FullName, backupTypes, changeType, isBackup));
            }
            else
            {
                // A folder that is already known is un-deleted, given the default icon, and
                // rescanned.
                subFolder.IsDeleted = false;
                subFolder.Icon = (int)Enums.IconIndex.Default;
                _ = Task.Run(() =>
                    FileWatcherSubFolderFilesControl(subFolder.DirectoryInfo().GetFiles(), backupTypes,
                        changeType, isBackup));
                foreach (DirectoryInfo subDirectory in subFolder.DirectoryInfo().GetDirectories())
                    _ = Task.Run(() => FileWatcherSubFolderControl(subDirectory.FullName, backupTypes,
                        changeType, isBackup));
            }

            Client.SetLog(Enums.LogType.Info, $"Dosya/Klasor {changeType} --> {path}");
        }

        /// <summary>
        /// Registers each file with the server through "FileExists" and adds or refreshes its entry
        /// in AllFileData.
        /// </summary>
        [Obsolete("Function is deprecated", true)]
        private async Task FileWatcherSubFolderFilesControl(FileInfo[] files, Enums.BackupTypes backupTypes,
            WatcherChangeTypes changeType, bool isBackup = false)
        {
            foreach (FileInfo fileInfo in files)
            {
                SubFile
                    subFile = AllFileData.SingleOrDefault(sub =>
                        sub.Path.Equals(fileInfo.FullName, StringComparison.OrdinalIgnoreCase));
                if (subFile == null)
                {
                    // For a new file, the parent folder is found by directory path, ignoring case,
                    // and its Id is sent as folderId.
                    Backup parentFolder = AllBackupData.Single(parent =>
                        parent.Path.Equals(fileInfo.DirectoryName, StringComparison.OrdinalIgnoreCase));
                    NameValueCollection param = InfoHelper.FileInfoToParam(fileInfo);
                    param.Add("folderId", parentFolder.Id.ToString());
                    param.Add("LastBackup", Helper.DateCultureInfoTr(DateTime.Now));

                    _ = Client.ServerReq("FileExists", param.ToFormUrlEncodedContent(), o =>
                    {
                        Token.Backup data = null;
                        if (o.status == true)
                        {
                            HasBackup.BackupInfo backupInfo = $"{o.data}".ToObject<HasBackup.BackupInfo>();
                            if (backupInfo != null)
                            {
                                data = backupInfo.Backup;
                                SubFile subfile = backupInfo.SubFile;
                                if (subfile != null)
                                {
                                    AllFileData.Add(subfile);
                                }
                            }
                        }

                        // The profile request is sent only for BackupType Premium or any later
                        // value, when the server's backup directory is "Documents", and only while
                        // CheckStorage passes.
                        if (_token.backupType >= Token.BackupType.Premium && data != null &&
                            data.clientBackupDir == "Documents")
                            if (CheckStorage()) _ = Client.ServerReq("ProfileData");
                    }).Result;
                }
                else
                {
                    // A known file takes its size and write time from disk and is marked not
                    // deleted.
                    subFile.LastModifyDate = fileInfo.LastWriteTime;
                    subFile.Size = fileInfo.Length;
                    subFile.IsDeleted = false;
                    subFile.Icon = (int)FileIcon.BackedUp;
                    // Single throws when no folder has the file's FolderId, which ends the loop
                    // for the remaining files.
                    Backup parentFolder = AllBackupData.Single(parent =>
                        parent.Id == subFile.FolderId);

                    _ = Client.ServerReq("FileExists", subFile.ToParamEncode(), o =>
                    {
                        Token.Backup data = null;
                        if (o.status == true)
                        {
                            HasBackup.BackupInfo backupInfo = $"{o.data}".ToObject<HasBackup.BackupInfo>();
                            if (backupInfo != null)
                            {
                                data = backupInfo.Backup;
                                SubFile subfile = backupInfo.SubFile;
                                // In this branch the file is already listed; the server's
                                // record is added only when no entry has its path.
                                if (subfile != null && !AllFileData.Any(sub =>
                                        sub.Path.Equals(subfile.Path, StringComparison.OrdinalIgnoreCase)))
                                {
                                    AllFileData.Add(subfile);
                                }
                            }
                        }

                        if (_token.backupType >= Token.BackupType.Premium && data != null &&
                            data.clientBackupDir == "Documents")
                            if (CheckStorage()) _ = Client.ServerReq("ProfileData");
                    }).Result;
                }
            }

            // The log names the first file's directory. An empty array writes nothing, so files[0]
            // is never read.
            if (files.Length != 0)
                Client.SetLog(Enums.LogType.Info,
                    $"Watcher {changeType} --> '{files[0].Directory.FullName}' {files.Length} Adet Dosya Güncellendi");
        }
    }
}

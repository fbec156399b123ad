/*
 * Keeps a local SQLite copy of the backup, file and version records in step with the server, and
 * runs a background pass on a timer. GetBackupData compares the server's record counts with the
 * local row counts. On any mismatch it reloads all three tables, makes sure the Settings row
 * exists, starts the timer and then fills the root list and the action log. Each tick of
 * DoWorkAsync is guarded by a semaphore and the _isSubControl flag, and runs these steps in order:
 * a daily update check, moving roots under an Id-named remote folder, data checks, deleting
 * expired items over FTP, and backing up roots that are not deleted. The fields _isSubControl,
 * _checkedFolder, _checkFiles and _checkedFiles carry progress state between these passes and are
 * reset when each pass ends.
 */
using FluentFTP;
using FluentFTP.Exceptions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using SybeFen.Functions.Enums;
using SybeFen.Functions.Ftp;
using SybeFen.Functions.SQLite;
using SybeFen.Models.Dtos;
using SybeFen.Models.Local;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using SybeFen.Functions;
using SybeFen.Models;

namespace SybeFen
{
    public partial class CloudService : Form
    {
        /// <summary>
        /// The refreshBtn flag re-enables the refresh controls. The isBackData flag skips the
        /// server sync and the log request and reuses the cached _allLogData.
        /// </summary>
        private async void GetBackupData(bool refreshBtn = false, bool isAddData = false, bool isBackData = false)
        {
            if (refreshBtn)
            {
                lvCtxMenuItemYenile.Enabled = true;
                tsBtnRefresh.Enabled = true;
            }
            
            // _refreshControl works as a gate: the method returns at once while it is false, and
            // it is cleared here so a second call made during the awaits below does nothing until
            // the flag is set again.
            if (!_refreshControl) return;
            _refreshControl = false;
            tsBtnBack.Enabled = false;
            
            
            // All three lists and both back-navigation path stacks are emptied, so RootList
            // redraws from the root.
            listViewFolders.Items.Clear();
            listViewFolderTrash.Items.Clear();
            listViewActions.Items.Clear();
            _backFolderPaths.Clear();
            _backTrashPaths.Clear();
            
            
            if (!isBackData)
            {
                int backupCount = 0;
                int fileCount = 0;
                int versionedFileCount = 0;
                
                // The callback only runs on success. When the request fails, the counts stay zero
                // and countSuccess is false, so the reload condition below cannot fire.
                bool countSuccess = await Client.ServerReq("GetDataCount", null, (dynamic o) =>
                {
                    backupCount = (int)o.backupCount;
                    fileCount = (int)o.fileCount;
                    versionedFileCount = (int)o.versionedFileCount;
                    
                });
                
                // The database file must exist before the COUNT queries run against it.
                _localSql.CheckDbFileAndCreate();
                
                
                // GetSumOfSize is used here with COUNT queries, so each value is a row count
                // returned as a long.
                long localBackupCount = _localSql.GetSumOfSize("SELECT COUNT(*) FROM Backup");
                long localFileCount = _localSql.GetSumOfSize("SELECT COUNT(*) FROM SubFile");
                long localVsCount = _localSql.GetSumOfSize("SELECT COUNT(*) FROM VersionedFileData");
                
                Client.SetLog(Enums.LogType.Info, string.Format("bCount: {0}/{1} | fCount: {2}/{3} | vsCount: {4}/{5}", localBackupCount, backupCount, localFileCount, fileCount, localVsCount, versionedFileCount));
                
                // The add buttons stay disabled while the tables may be rebuilding and are
                // re-enabled after the reload block, whether or not it ran.
                tsBtnFolderAdd.Enabled = false;
                tsBtnFileAdd.Enabled = false;
                
                // Any mismatch between the server's backup, file or version counts and the local
                // rows triggers a full reload. A backup or file count that differs alone is
                // enough, and so is a version count that differs alone. Without the server's
                // counts the local rows are kept as they are.
                if (countSuccess && (!(backupCount == localBackupCount && fileCount == localFileCount) || !(versionedFileCount == localVsCount)))
                {
                    _localSql.CheckDbFileAndCreate(true);
                    _isSubControl = true;
                    _checkedFolder = "Veriler Yükleniyor";
                    // _checkFiles is the total number of rows expected, used for progress. For
                    // example, 3 backups, 40 files and 7 versions give 50. Setting _isSubControl
                    // makes timer ticks return early during the reload.
                    _checkFiles = backupCount + fileCount + versionedFileCount;
                    // The three fetches run one after another inside a single thread-pool task:
                    // backups, then files, then versions. Each fetch receives its own expected
                    // count. WhenAll over this one task simply awaits it.
                    var reloadTask = Task.Run(async () =>
                    {
                        await FetchDataAndSaveAsync<Backup>("GetDataBackup",
                            (o) => o.ToObject<Backup>(), backupCount);

                        await FetchDataAndSaveAsync<SubFile>("GetDataFile",
                            (o) => o.ToObject<SubFile>(), fileCount);

                        await FetchDataAndSaveAsync<VersionedFileData>("GetDataVersionedFile",
                            (o) => o.ToObject<VersionedFileData>(), versionedFileCount);
                    });

                    await Task.WhenAll(reloadTask);

                    // Progress state is cleared so the next pass starts from zero.
                    _isSubControl = false;
                    _checkFiles = 0;
                    _checkedFiles = 0;
                    _checkedFolder = "";
                    
                }
                
                tsBtnFolderAdd.Enabled = true;
                tsBtnFileAdd.Enabled = true;
                
                try
                {
                    // A new Settings row 1 stores the current time as CheckAppUpdate, so the first
                    // daily update check in CheckAppUpdate happens a day later. Errors here are
                    // logged and do not stop the rest of the method.
                    _localSql.CreateTables();
                    if (!_localSql.CheckIfExists("SELECT COUNT(*) FROM Settings WHERE Id=1"))
                    {
                        Settings settings = new()
                        {
                            Id = 1,
                            CheckAppUpdate = DateTime.Now
                        };
                        _localSql.InsertOrUpdateData([settings]);
                    }
                }
                catch (Exception ex)
                {
                    string eMessage = Helper.GetExceptionInner(ex);
                    Client.SetLog(Enums.LogType.Error, "Local settings error! (" + eMessage + ")", true);
                }

                _isGetBackup = true;
                _timerStartedAt = DateTime.Now;
                // The ??= creates the timer only once. Its first tick fires immediately and later
                // ticks come every hour. Later calls only reset _timerStartedAt.
                _timer ??= new System.Threading.Timer(DoWorkAsync, null, TimeSpan.Zero, TimeSpan.FromHours(1));
            }
            
            RootList();
            
            // If the GetLogs request fails, the method returns before the action list is filled.
            // With isBackData set, the previously fetched logs are shown again.
            if (!isBackData)
                if (!await Client.ServerReq("GetLogs", null, (dynamic o) =>
                    {
                        _allLogData = ((JArray)o.data).ToObject<List<Log>>();
                    }))
                    return;
            // Each log row has an empty first column and uses TypeId as its image index. The entry
            // time is shifted forward three hours before it is formatted in the current culture.
            listViewActions.Items.AddRange(_allLogData.Select((log) => new ListViewItem(new string[]
                {
                    "", log.Type, log.Content, log.EntryDate.AddHours(3).ToString(System.Globalization.CultureInfo.CurrentCulture)
                }, log.TypeId)).ToArray());
            
            if (this.bgSubFileWork.IsBusy || this._isSubControl)
                return;
        }

        /// <summary>
        /// For each backed-up root, moves the remote copy from BackedupPath to /{Id}{BackedupPath},
        /// for example "/Docs" to "/12/Docs" for Id 12. The move only happens when the old location
        /// exists and the new one does not. CheckArchive selects file checks and file moves;
        /// otherwise directories are used. Any exception is logged and ends the loop for the
        /// remaining roots. The using block disposes the connection on either path.
        /// </summary>
        private async Task CheckFolderMoveToIdFolder(CancellationToken token = default)
        {
            try
            {
                List<Backup> roots = _localSql.ExecuteQueryAndFetchData<Backup>("SELECT * FROM Backup WHERE UstId=0 AND IsBackedup=1");
                using (AsyncFtpClient conn = new())
                {
                    FtpConfig.ConfigureConnection(conn);
                    await conn.Connect(token);
                    foreach (var backup in roots)
                    {
                        var newRemoteFolder = $"/{backup.Id}";
                        var newRemotePath = $"/{backup.Id}{backup.BackedupPath}";
                        bool oldRemoteExists = backup.CheckArchive ? await FtpConnection.FileExists(backup.BackedupPath, conn, token) : await FtpConnection.DirectoryExists(backup.BackedupPath, conn, token);
                        bool newRemoteFullPathExists = backup.CheckArchive ? await FtpConnection.FileExists(newRemotePath, conn, token) : await FtpConnection.DirectoryExists(newRemotePath, conn, token);
                        if (oldRemoteExists && !newRemoteFullPathExists)
                        {
                            // The move is attempted only if creating /{Id} reports success, and
                            // the move's result is discarded.
                            if (await FtpConnection.CreateDirectory(newRemoteFolder, conn, token))
                            {
                                _ = backup.CheckArchive ? await FtpConnection.MoveFile(backup.BackedupPath, newRemotePath, conn, token) :
                                    await FtpConnection.MoveDirectory(backup.BackedupPath, newRemotePath, conn, token);
                            }
                        }
                        else
                        {
                            // Roots that are already moved, or missing remotely, are only written
                            // to debug output.
                            Debug.WriteLine($"{backup.Name} oldRemoteExists: {oldRemoteExists}, newRemoteFullPathExists: {newRemoteFullPathExists}");
                        }
                    }

                    await conn.Disconnect(token);
                }
                    
            }
            catch (Exception ex)
            {
                _ = Helper.WriteCatchLog(ex, "CheckFolderMoveToIdFolder");
            }
        }

        /// <summary>
        /// Reads Settings row 1, which GetBackupData creates. If the last check is more than a day
        /// old, it uploads two log files from the temp folder, stores the current time, and then
        /// runs the version check. For example, with a stored time of 10:00, a tick at 09:00 the
        /// next day does nothing and one at 11:00 runs. The running assembly version is sent to the
        /// server on every call.
        /// </summary>
        private async Task CheckAppUpdate()
        {
            Settings settings = _localSql.FetchSingle<Settings>("SELECT * FROM Settings WHERE Id=1 LIMIT 1");
            if (settings.CheckAppUpdate.AddDays(1) < DateTime.Now)
            {
                
                var tempPath = Path.Combine(Path.GetTempPath(), "Torneria");
                await Client.SendLogFile(Path.Combine(tempPath, "local.log"));
                await Client.SendLogFile(Path.Combine(tempPath, "Program.log"));

                settings.CheckAppUpdate = DateTime.Now;
                _localSql.InsertOrUpdateData([settings]);
                
                Helper.CheckAppVersionAndUpdate();
            }
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version!.ToString();
            await Client.SendAsync<object>("SetAppVersion", new { version });
        }
        
        /// <summary>
        /// Timer callback. _timerStartedAt is reset on every tick, including ticks that return
        /// early. Ticks are skipped during a data reload or when there is no internet connection.
        /// </summary>
        private async void DoWorkAsync(object state)
        {
            _timerStartedAt = DateTime.Now;
            if (_isSubControl)
                return;

            if (!CheckInternetStatus())
                return;

            // WaitAsync(0) does not wait. If the previous pass still holds the semaphore, this
            // tick is dropped rather than queued.
            if (await _semaphore.WaitAsync(0))
            {
                try
                {
                    Debug.WriteLine("Uzun süreli arka plan çalışması başladı: " + DateTime.Now);
                    
                    _isSubControl = true;
                    
                    _checkedFolder = "Taranıyor...";
                    Client.SetLog(Enums.LogType.Info, "Dosyalar ve yedekler taranıyor...", true);

                    // The steps run strictly in sequence, and an exception in any one of them
                    // skips the rest and goes to the catch block.
                    await CheckAppUpdate();
                    await CheckFolderMoveToIdFolder();
                    await ProcessDataControl();
                    await ProcessDeleteDataControl();
                    
                    // Storage usage is computed after the deletion step has run.
                    AuthData.TotalDocumentStorageSize = GetUsageStorage();

                    _isSubControl = true;
                    _checkedFolder = "Yedekleniyor...";
                    // Connectivity is checked again before backing up, and only roots not marked
                    // deleted are passed on.
                    if (CheckInternetStatus())
                    {
                        var results = _localSql.ExecuteQueryAndFetchData<Backup>("SELECT * FROM Backup WHERE UstId=0 and IsDeleted=0");
                        await ProcessBackupLoadData(results);
                    }

                    _isSubControl = false;
                    _checkedFolder = "";
                    _checkFiles = 0;
                    _checkedFiles = 0;
                    
                    Debug.WriteLine("Uzun süreli işlem tamamlandı.");
                }
                catch (Exception ex)
                {
                    // Progress state is reset on failure as well, so a failed pass does not leave
                    // _isSubControl set and make every later tick return early.
                    _isSubControl = false;
                    _checkedFolder = "";
                    _checkFiles = 0;
                    _checkedFiles = 0;
                    var eMessage = Helper.GetExceptionInner(ex);
                    Client.SetLog(Enums.LogType.Error, "Arka Plan İşlemde Hata Olustu! (" + eMessage + ")", true);
                }
                finally
                {
                    // Releasing in finally keeps one failed pass from blocking every later tick.
                    _ = _semaphore.Release();
                }
            }
            else
            {
                Debug.WriteLine("Önceki işlem henüz bitmedi, bu seferlik işlem atlandı.");
            }
        }

        /// <summary>
        /// Collects everything due for remote deletion into one list and hands it to FtpDelete.
        /// Every versioned file marked deleted is included. For backed-up roots, the due entries
        /// are added: an archive root and its /{Id} folder, or the folder tree's due files and
        /// folders plus the /{Id} folder once the root itself is due.
        /// </summary>
        private async Task ProcessDeleteDataControl(CancellationToken token = default)
        {
            List<DeleteData> delFiles = [];

            var currentDate = DateTime.Now;
            
            string vsQuery = $"SELECT Id, RemotePath AS DeletePath, {(int)DeleteDataType.VersionFile} AS DeleteDataType FROM {nameof(VersionedFileData)} WHERE IsDeleted=1";
            delFiles.AddRange(_localSql.ExecuteQueryAndFetchDataAnyType<DeleteData>(vsQuery));
            
            List<Backup> results = _localSql.ExecuteQueryAndFetchData<Backup>("SELECT * FROM Backup WHERE UstId=0 AND IsBackedup=1");

            foreach (var backup in results)
            {
                if (backup.CheckArchive && backup.IsDeleted)
                {
                    // An entry is due once its completely-removed date has passed, or 15 days
                    // after DeletionDate under the fifteen-day period. A null DeletionDate makes
                    // the comparison false.
                    if ((backup.CompletelyRemoved && backup.CompletelyRemovedDate < currentDate) ||
                        (backup.DeletePeriodType == DeletePeriodType.FifteenDayLater && backup.DeletionDate?.AddDays(15) < currentDate))
                    {
                        delFiles.Add(new DeleteData()
                        {
                            Id = backup.Id,
                            DeletePath = $"/{backup.Id}{backup.BackedupPath}",
                            DeleteDataType = DeleteDataType.BackupData,
                        });
                        
                        delFiles.Add(new DeleteData()
                        {
                            Id = backup.Id, 
                            DeletePath = $"/{backup.Id}",
                            DeleteDataType = DeleteDataType.Folder
                        });
                    }
                }
                else
                {
                    // For folder roots, the root's own period type decides whether descendants
                    // also qualify by DeletionDate being older than the current time minus 15
                    // days.
                    var deletionQuery = backup.DeletePeriodType == DeletePeriodType.FifteenDayLater
                        ? $"OR (DeletionDate<'{currentDate.AddDays(-15):yyyy-MM-dd HH:mm:ss}')"
                        : "";

                    // The recursive CTE starts at the root row and adds every row whose UstId
                    // points to a row already in the tree. Rows that name themselves as parent are
                    // excluded, which stops the recursion from looping. Paths are prefixed with
                    // /{rootId}.
                    var backupsQuery =
                        $$"""
                        WITH RECURSIVE FolderTree AS (
                            -- Başlangıç noktası olarak belirtilen klasörü de dahil ediyoruz.
                            SELECT
                                b.*
                            FROM
                                {{nameof(Backup)}} b
                            WHERE
                                b.Id = {{backup.Id}}  -- Başlangıç klasörünü de dahil etmek için bu satırı değiştirdik.
                        
                            UNION ALL
                        
                            -- Kendisinin UstId'si olan tüm alt klasörleri ekliyoruz.
                            SELECT
                                b.*
                            FROM
                                {{nameof(Backup)}} b
                            INNER JOIN
                                FolderTree pp ON b.UstId = pp.Id
                            WHERE 
                                b.UstId != b.Id
                        )
                        SELECT Id, '/{{backup.Id}}' || BackedupPath AS DeletePath, {{(int)DeleteDataType.Folder}} AS DeleteDataType
                        FROM FolderTree
                        WHERE IsDeleted = 1 
                          AND ((CompletelyRemoved = 1 AND CompletelyRemovedDate < '{{currentDate:yyyy-MM-dd HH:mm:ss}}') {{deletionQuery}}) ORDER BY Id DESC
                        """;

                    // Files are matched by RootFolderId directly, not through the folder tree,
                    // using the same due conditions.
                    var filesQuery =
                            $"""
                            SELECT Id, '/{backup.Id}'||BackedupPath AS DeletePath, {(int)DeleteDataType.SubFile} AS DeleteDataType FROM {nameof(SubFile)}
                            WHERE RootFolderId={backup.Id} AND IsDeleted=1 AND ((CompletelyRemoved=1 AND CompletelyRemovedDate<'{currentDate:yyyy-MM-dd HH:mm:ss}') {deletionQuery}) ORDER BY Id DESC
                            """;

                    List<DeleteData> backups = _localSql.ExecuteQueryAndFetchDataAnyType<DeleteData>(backupsQuery);
                    List<DeleteData> files = _localSql.ExecuteQueryAndFetchDataAnyType<DeleteData>(filesQuery);
                    
                    // Files are queued before folders, and both query results are ordered by Id,
                    // highest first.
                    delFiles.AddRange(files);
                    delFiles.AddRange(backups);
                    
                    // When the root itself is due, its whole /{Id} folder is queued after its
                    // contents.
                    if ((backup.IsDeleted && backup.CompletelyRemoved && backup.CompletelyRemovedDate < currentDate) ||
                        (backup.IsDeleted && backup.DeletePeriodType == DeletePeriodType.FifteenDayLater && backup.DeletionDate?.AddDays(15) < currentDate))
                    {

                        delFiles.Add(new DeleteData() { Id = backup.Id, DeletePath = $"/{backup.Id}", DeleteDataType = DeleteDataType.Folder });
                    }
                }
            }

            // FtpDelete is called only when at least one entry was collected.
            if (delFiles.Count > 0) await FtpDelete(delFiles, token);
        }
        
    }
}

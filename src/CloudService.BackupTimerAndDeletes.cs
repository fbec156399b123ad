/*
 * Keeps backup records in step with what is on disk and on the server. Three SQL helpers run a
 * recursive query that starts at one folder row in the local Backup table, climbs its UstId parent
 * chain, and updates every row on that path. The timer handler and its helpers work on the
 * in-memory lists AllFileData, AllBackupData and AllVsFileData. They report missing files and
 * folders through Client.ServerReq, send stale top-level folders to FtpBackup, and then gather
 * delete candidates. DeletePeriodControl decides expiry from the DeletePeriodType of the record's
 * root folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using SybeFen.Functions.Enums;
using SybeFen.Functions.SQLite;
using SybeFen.Models;
using SybeFen.Models.Dtos;

namespace SybeFen
{
    public partial class CloudService : Form
    {
        #region Sql Workers

        /// <summary>
        /// Marks folderId and its ancestors as backed up at lastBackup, clears the deleted, removed
        /// and error flags, and sets Icon 0. The CTE joins each found row's UstId to the next row's
        /// Id. A parent row whose UstId equals its own Id is left out, which also ends the climb
        /// there. Example: 7 has UstId 3 and 3 has UstId 0, so rows 7 and 3 are updated. The
        /// yyyy-MM-dd HH:mm:ss text sorts in time order. The method returns void, so callers cannot
        /// wait for the update.
        /// </summary>
        private async void FolderHierarchyUpdate(int folderId, DateTime lastBackup)
        {
            string query = $@"WITH RECURSIVE FolderPath AS (
SELECT
    Backup.Id as Id,
    Backup.UstId as UstId
    --Backup.LastBackup as LastBackup
FROM
    Backup
WHERE
    Id={folderId}
    
UNION ALL

SELECT
    k.Id as Id,
    k.UstId as UstId
    --k.LastBackup as LastBackup
FROM
    Backup k
INNER JOIN
    FolderPath fp on k.Id=fp.UstId
WHERE 
    k.UstId!=k.Id
)
UPDATE Backup
SET LastBackup='{lastBackup:yyyy-MM-dd HH:mm:ss}', IsBackedup=1, IsDeleted=0, CompletelyRemoved=0, CompletelyRemovedDate=null,IsError=0,Icon=0
WHERE Id IN (SELECT Id FROM FolderPath)";
            await _localSql.ExecuteNonQueryAsync(query);
        }

        /// <summary>
        /// Uses the same ancestor walk to stamp DeletionDate with the current local time, set
        /// IsDeleted=1 and set Icon=2 on the folder and each parent.
        /// </summary>
        private async void FolderHierarchyMarkDeleteUpdate(int folderId)
        {
            string query = $@"WITH RECURSIVE FolderPath AS (
SELECT
    Backup.Id as Id,
    Backup.UstId as UstId,
    Backup.LastBackup as LastBackup
FROM
    Backup
WHERE
    Id={folderId}
    
UNION ALL

SELECT
    k.Id as Id,
    k.UstId as UstId,
    k.LastBackup as LastBackup
FROM
    Backup k
INNER JOIN
    FolderPath fp on k.Id=fp.UstId
WHERE 
    k.UstId!=k.Id
)
UPDATE Backup
SET DeletionDate='{DateTime.Now:yyyy-MM-dd HH:mm:ss}', IsDeleted=1,Icon=2
WHERE Id IN (SELECT Id FROM FolderPath)";
            await _localSql.ExecuteNonQueryAsync(query);
        }

        /// <summary>
        /// Uses the same ancestor walk to clear CompletelyRemoved, its date and IsDeleted, and to
        /// reset Icon to 0. LastBackup and IsBackedup stay as they are, unlike
        /// FolderHierarchyUpdate.
        /// </summary>
        private async void FolderHierarchyUnMarkDeleteUpdate(int folderId)
        {
            string query = $@"WITH RECURSIVE FolderPath AS (
SELECT
    Backup.Id as Id,
    Backup.UstId as UstId
FROM
    Backup
WHERE
    Id={folderId}
    
UNION ALL

SELECT
    k.Id as Id,
    k.UstId as UstId
FROM
    Backup k
INNER JOIN
    FolderPath fp on k.Id=fp.UstId
WHERE 
    k.UstId!=k.Id
)
UPDATE Backup
SET CompletelyRemoved=0, CompletelyRemovedDate=null, IsDeleted=0,Icon=0
WHERE Id IN (SELECT Id FROM FolderPath)";
            await _localSql.ExecuteNonQueryAsync(query);
        }

        #endregion

        #region FUNCTIONS

        /// <summary>
        /// Step order matters. If the loaded data is over an hour old and no load is running, the
        /// tick reloads and returns, skipping everything else. Otherwise it may start
        /// bgSubFileWork, pauses five seconds, and only then runs the backup pass.
        /// </summary>
        [Obsolete("Function is deprecated", error: true)]
        private async void timer_BackupService_Tick(object sender, EventArgs e)
        {
            #region Periyodik Kontroller

            if (_getBackupTime.AddHours(1) < DateTime.Now && !_isGetBackup) //Planlanan doyalarda işlemler tamamlanmış ise veriler tekrar çekiliyor.
            {
                GetBackupData(false, false, false);
                return;
            }

            if (!bgSubFileWork.IsBusy && !_isSubControl && _subFileWorkTime.AddHours(1) < DateTime.Now)
                bgSubFileWork.RunWorkerAsync();

            System.Threading.Thread.Sleep(5000);

            #endregion

            // && short-circuits, so the FTP check is only made when no backup or sub control is
            // running.
            if (!_isBackupWork && !_isSubControl && await Client.IsWorkedFtp())
            {
                bool isRefreshNeeded = false;

                #region Olmayan Dosyaları Liste Atanıyor.

                // Each non-deleted file whose FileExists is false is reported, and any report sets
                // isRefreshNeeded.
                foreach (var subFile in AllFileData.Where(subFile => subFile != null && !subFile.IsDeleted && !subFile.FileExists))
                {
                    await ProcessFileNotExistsAsync(subFile);
                    isRefreshNeeded = true;
                }

                #endregion

                #region Yedeklenen Klasörlerin Tüm İçindekiler kontrol ediliyor.

                // A backup counts as missing only when it exists neither as a file nor as a
                // directory.
                foreach (var backup in AllBackupData.Where(backup =>
                             backup != null && !backup.IsDeleted && !backup.FileExists && !backup.DirectoryExists))
                {
                    await ProcessBackupNotExistsAsync(backup);
                    isRefreshNeeded = true;
                }

                #endregion

                #region Ftp Yedekleme

                //Üst klasörler Liste atanıyor.

                var folderList = AllBackupData
                    .Where(folder => folder != null && !folder.IsDeleted && folder.UstId == 0)
                    .Where(ShouldAddToFolderList)
                    .ToList();

                // Only top-level folders (UstId 0) that are not deleted are passed here.
                // ShouldAddToFolderList also requires their LastBackup to be more than four hours
                // old.
                await FtpBackup(folderList);

                #endregion

                // The Func<Task> overload makes Task.Run unwrap the inner task, so this await
                // lasts until ProcessDeleteOldFilesAsync completes.
                await Task.Run(new Func<Task>(ProcessDeleteOldFilesAsync));

                #region Veri Tabanı Güncelleme

                // This overwrites the field, so a pass with nothing missing resets it to false.
                _refreshControl = isRefreshNeeded;

                #endregion
            }
        }

        /// <summary>
        /// Sends Path and Id form-url-encoded to FileNotExists, and the callback discards the
        /// response.
        /// </summary>
        [Obsolete("Function is deprecated", error: true)]
        private async Task ProcessFileNotExistsAsync(SubFile file)
        {
            var param = Functions.ParamHelper.ToFormUrlEncodedContent(new NameValueCollection
            {
                {"Path", file.Path},
                {"Id", file.Id.ToString()}
            });
            await Client.ServerReq("FileNotExists", param, _ => { });
        }

        /// <summary>
        /// Each missing, non-deleted file is reported to the server. A file that was backed up is
        /// soft-deleted with Icon 5, and its version entries are flagged. A file never backed up is
        /// dropped from AllFileData.
        /// </summary>
        [Obsolete("Function is deprecated", error: true)]
        private async Task FileOldDelete()
        {
            // The ToList snapshot lets the loop call AllFileData.Remove without changing the
            // sequence being enumerated.
            var missingFiles = AllFileData.Where(file => !file.FileExists)
                .Where(file => !file.IsDeleted).ToList();

            foreach (var file in missingFiles.Where(file => !file.FileExists).Where(file => !file.IsDeleted))
            {
                await ProcessFileNotExistsAsync(file);

                if (file.IsBackedup)
                {
                    file.IsDeleted = true;
                    file.DeletionDate = DateTime.Now;
                    file.Icon = 5;

                    // Version entries are linked to their file through FileId.
                    foreach (var versionedFile in AllVsFileData.Where(x => x.FileId == file.Id))
                    {
                        versionedFile.IsDeleted = true;
                    }
                }
                else
                {
                    AllFileData.Remove(file);
                }
            }
        }

        /// <summary>
        /// Folders that are gone from disk are reported. Backed-up ones are soft-deleted with Icon
        /// 2, and the rest are removed from AllBackupData. The ToList snapshot allows that removal
        /// during the loop.
        /// </summary>
        [Obsolete("Function is deprecated", error: true)]
        private async Task FolderOldDelete()
        {
            // The == comparison matches only entries whose attributes are exactly Directory, with
            // no other flag combined.
            var subFolders = AllBackupData.Where(x => x != null && x.FileAttribute == System.IO.FileAttributes.Directory && !x.DirectoryExists && !x.IsDeleted).ToList();

            foreach (var subFolder in subFolders)
            {
                await ProcessSubFolderNotExistsAsync(subFolder);

                if (subFolder.IsBackedup)
                {
                    subFolder.IsDeleted = true;
                    subFolder.DeletionDate = DateTime.Now;
                    subFolder.Icon = 2;
                }
                else
                {
                    AllBackupData.Remove(subFolder);
                }
            }
        }

        [Obsolete("Function is deprecated", error: true)]
        private async Task ProcessSubFolderNotExistsAsync(Backup backup)
        {
            await Client.ServerReq("SubFolderNotExists", backup.ToParamEncode(), _ => { });
        }

        /// <summary>
        /// This request uses lowercase path and id keys, while ProcessFileNotExistsAsync uses Path
        /// and Id.
        /// </summary>
        [Obsolete("Function is deprecated", error: true)]
        private async Task ProcessBackupNotExistsAsync(Backup backup)
        {
            var param = Functions.ParamHelper.ToFormUrlEncodedContent(new NameValueCollection
            {
                {"path", backup.Path},
                {"id", backup.Id.ToString()}
            });
            await Client.ServerReq("BackupNotExists", param, _ => { });
        }

        /// <summary>
        /// The result is true once LastBackup plus four hours is in the past. Example: a folder
        /// last backed up at 08:00 qualifies after 12:00.
        /// </summary>
        [Obsolete("Function is deprecated", error: true)]
        private bool ShouldAddToFolderList(Backup folder)
        {
            return folder.LastBackup
                .AddHours(3)
                .AddHours(1) < DateTime.Now;
        }

        [Obsolete("Function is deprecated", error: true)]
        private bool CheckPeriod(Periods period, DateTime lastBackup)
        {
            // The period argument is not used; every folder gets the same 4-hour interval as
            // ShouldAddToFolderList.
            return lastBackup
                .AddHours(3)
                .AddHours(1) < DateTime.Now;
        }

        /// <summary>
        /// The method returns true only when data.IsDeleted is set, the root folder's
        /// DeletePeriodType is FifteenDayLater, and DeletionDate plus 15 days has passed. Example:
        /// a record deleted at 10:00 on day 0 qualifies after 10:00 on day 15. Single throws when
        /// an Id is missing or duplicated, and the lookups run even for records that are not
        /// deleted. DeletionDate must be set whenever IsDeleted is, or .Value throws.
        /// </summary>
        [Obsolete("Function is deprecated", error: true)]
        private bool DeletePeriodControl(BaseData data, bool isFileData = false)
        {
            var shouldDelete = false;
            var currentDate = DateTime.Now;

            if (isFileData)
            {
                // File records take their rule from the folder named by RootFolderId, not from a
                // parent climb.
                var file = AllFileData.Single(f => f.Id.Equals(data.Id));
                var folder = AllBackupData.Single(r => r.Id.Equals(file.RootFolderId));

                if (data.IsDeleted)
                {
                    switch (folder.DeletePeriodType)
                    {
                        case DeletePeriodType.None:
                            shouldDelete = false;
                            break;
                        case DeletePeriodType.FifteenDayLater:
                            if (data.DeletionDate.Value.AddDays(15) < currentDate)
                                shouldDelete = true;
                            break;
                        default:
                            shouldDelete = false;
                            break;
                    }
                }
            }
            else
            {
                var root = AllBackupData.Single(b => b.Id.Equals(data.Id));
                // The climb stops at the first folder whose UstId is zero or negative, and that
                // folder's DeletePeriodType applies.
                while (root.UstId > 0)
                {
                    root = AllBackupData.Single(r => r.Id.Equals(root.UstId));
                }

                if (data.IsDeleted)
                {
                    switch (root.DeletePeriodType)
                    {
                        case DeletePeriodType.None:
                            shouldDelete = false;
                            break;
                        case DeletePeriodType.FifteenDayLater:
                            if (data.DeletionDate.Value.AddDays(15) < currentDate)
                                shouldDelete = true;
                            break;
                        default:
                            shouldDelete = false;
                            break;
                    }
                }
            }

            return shouldDelete;
        }

        /// <summary>
        /// Collects DeleteData entries in four groups, in order. First come archive-checked
        /// backups, then files, then empty directories, then deleted version files. Each entry
        /// carries the path to delete and its DeleteDataType.
        /// </summary>
        [Obsolete("Function is deprecated", error: true)]
        private async Task ProcessDeleteOldFilesAsync()
        {
            var delFiles = new List<DeleteData>();
            var currentDate = DateTime.Now;

            delFiles.AddRange(
                AllBackupData.Where(backup =>
                {
                    if (backup.CheckArchive)
                    {
                        // && binds tighter than ||. A backup qualifies either when it is
                        // CompletelyRemoved with a past CompletelyRemovedDate, or when its delete
                        // period has expired.
                        return backup.CompletelyRemovedDate < currentDate && backup.CompletelyRemoved ||
                               DeletePeriodControl(backup);
                    }

                    return false;
                })
                    .Select(backup => new DeleteData
                    {
                        Id = backup.Id,
                        DeletePath = backup.BackedupPath,
                        DeleteDataType = DeleteDataType.BackupData
                    })
                    .ToList());

            delFiles.AddRange(
                AllFileData.Where(file =>
                    {
                        // Files have no CheckArchive gate, so every file record is checked.
                        if (file.CompletelyRemoved && file.CompletelyRemovedDate < currentDate) return true;
                        return DeletePeriodControl(file, isFileData: true);
                    })
                    .Select(file => new DeleteData
                    {
                        Id = file.Id,
                        DeletePath = file.BackedupPath,
                        DeleteDataType = DeleteDataType.SubFile
                    })
                    .ToList());

            delFiles.AddRange(
                AllBackupData.Where(folder =>
                    {
                        // A directory qualifies only when no Backup row has it as UstId and no
                        // file has it as FolderId. The check runs against the full lists, so
                        // children queued for deletion in this same pass still block it.
                        if (folder.CheckDirectory &&
                            (folder.CompletelyRemovedDate < currentDate && folder.CompletelyRemoved ||
                             DeletePeriodControl(folder)))
                            return AllBackupData.All(x => x.UstId != folder.Id) &&
                                   AllFileData.All(x => x.FolderId != folder.Id);
                        return false;
                    })
                    .OrderByDescending(folder => folder.UstId)
                    .Select(folder => new DeleteData
                    {
                        Id = folder.Id,
                        DeletePath = folder.BackedupPath,
                        DeleteDataType = DeleteDataType.Folder
                    })
                    .ToList());

            // Every version file flagged IsDeleted is queued with no period check, and its
            // RemotePath is used instead of BackedupPath.
            delFiles.AddRange(
                AllVsFileData
                    .Where(vsFile => vsFile.IsDeleted)
                    .Select(vsFile => new DeleteData
                    {
                        Id = vsFile.Id,
                        DeletePath = vsFile.RemotePath,
                        DeleteDataType = DeleteDataType.VersionFile
                    })
                    .ToList());
        }

        #endregion
    }
}

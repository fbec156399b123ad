/*
 * Reconciles the local SQLite records of backup roots, their subfolders, files and file versions
 * with what is on disk, then rebuilds the root lists shown in the form. ProcessDataControl goes
 * over every live root: a CheckArchive root is judged only by whether it still exists, while a
 * folder root goes through TraverseFileSystem. TraverseFileSystem loads disk paths into temporary
 * tables and diffs them against the Backup and SubFile tables, filling the caller's lists of new,
 * vanished, reappeared and moved entries. ProcessDataControl then soft-deletes what was already
 * backed up, removes what was not, restores what reappeared and re-links moved files and their
 * versions. Afterwards it cascades deletion from deleted roots, flags versions whose owner is
 * gone, and hands RootList to the UI thread. NewBackupData and NewFileData turn raw paths into
 * unsaved records with root-relative remote paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using SybeFen.Models;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using SybeFen.Functions.Ftp;
using System.Collections.Generic;
using SybeFen.Functions.SQLite;
using System.Net.NetworkInformation;
using System.Collections.Concurrent;
using Microsoft.Win32;
using SybeFen.Functions;

namespace SybeFen
{
    public partial class CloudService : Form
    {
        /// <summary>
        /// Runs one reconciliation pass over all live roots. Any exception ends the pass at that
        /// point and is logged with its inner message. The five-second wait at the end runs after a
        /// failed pass as well as a successful one.
        /// </summary>
        private async Task ProcessDataControl()
        {
            try
            {
                // Only roots (UstId 0, not deleted) are loaded here. Subfolders and files are
                // reached through TraverseFileSystem and through the cascade queries after the
                // loop.
                List<Models.Backup> results = _localSql.ExecuteQueryAndFetchData<Models.Backup>("SELECT * FROM Backup WHERE UstId=0 AND IsDeleted=0");

                // These collector lists are created once and passed to TraverseFileSystem, which
                // appends to them rather than replacing them.
                List<string> newBackupData = new List<string>();
                List<string> newFilesData = new List<string>();

                List<SubFile> nonExistentFiles = new List<SubFile>();
                List<Models.Backup> nonExistentBackups = new List<Models.Backup>();

                List<SubFile> existentFiles = new List<SubFile>();
                List<Models.Backup> existentBackups = new List<Models.Backup>();

                List<SubFile> oldRootFiles = new List<SubFile>();

                foreach (Models.Backup backup in results)
                {
                    // Clearing every list at the top of each iteration keeps one root's results
                    // from being applied again to the next root.
                    newBackupData.Clear();
                    newFilesData.Clear();
                    nonExistentFiles.Clear();
                    nonExistentBackups.Clear();
                    existentFiles.Clear();
                    existentBackups.Clear();
                    oldRootFiles.Clear();

                    // A CheckArchive root is judged only by FileExists, and no folder traversal
                    // happens for it.
                    if (backup.CheckArchive)
                    {
                        if (backup.FileExists)
                        {
                            continue;
                        }
                        else
                        {
                            // A missing item that was backed up is kept as a soft-deleted record
                            // with a deletion time. Its root-level versions (IsRootFile=1, RootId
                            // equal to this root) are flagged deleted as well. An item that was
                            // never backed up is removed through FetchRemoveBackupData instead.
                            if (backup.IsBackedup)
                            {
                                backup.IsDeleted = true;
                                backup.DeletionDate = DateTime.Now;
                                backup.Icon = 5;

                                var vsFiles = _localSql.ExecuteQueryAndFetchData<VersionedFileData>($"SELECT * FROM {nameof(VersionedFileData)} WHERE IsRootFile=1 AND RootId={backup.Id}");
                                foreach (var vsFile in vsFiles)
                                {
                                    vsFile.IsDeleted = true;
                                }

                                await FetchUpdateVersionFileData(vsFiles);
                                await FetchUpdateBackupData(new List<Models.Backup>(1) { backup });
                            }
                            else
                            {
                                await FetchRemoveBackupData(new List<Models.Backup>(1) { backup });
                            }

                        }
                    }
                    else
                    {
                        // Fills the collector lists for this root by comparing disk paths with
                        // stored rows. No record is written by this call.
                        await TraverseFileSystem(backup, newBackupData, newFilesData, nonExistentBackups, nonExistentFiles,
                                      existentBackups, existentFiles,
                                      oldRootFiles);

                        await ExecuteWithErrorHandling(() => ProcessAddNewBackupData(newBackupData, backup));
                        await ExecuteWithErrorHandling(() => ProcessAddNewFileData(newFilesData, backup));

                        _checkedFolder = "Taranıyor...";

                        // TraverseFileSystem lists only subfolders, never the root itself. A
                        // vanished root directory is therefore added here, so it goes through the
                        // same soft-delete or remove split as missing subfolders.
                        if (!backup.DirectoryExists)
                        {
                            nonExistentBackups.Add(backup);
                        }

                        List<SubFile> nonExistentBackedupFiles = new List<SubFile>();
                        List<SubFile> nonExistentRemoveFiles = new List<SubFile>();

                        // Missing files are split by IsBackedup. Backed-up ones become
                        // soft-deleted updates (Icon 5, deletion time), and the rest are removed.
                        // Example: three missing files with one backed up give one update and two
                        // removals.
                        foreach (var nonExistentFile in nonExistentFiles)
                        {
                            if (nonExistentFile.IsBackedup)
                            {
                                nonExistentFile.IsDeleted = true;
                                nonExistentFile.Icon = 5;
                                nonExistentFile.DeletionDate = DateTime.Now;
                                nonExistentBackedupFiles.Add(nonExistentFile);
                            }
                            else
                            {
                                nonExistentRemoveFiles.Add(nonExistentFile);
                            }
                        }

                        // Non-root versions of the files just soft-deleted are flagged deleted
                        // too. The Ids are joined with commas, so Ids 4 and 9 give FileId IN (4,
                        // 9).
                        var vsFiles = _localSql.ExecuteQueryAndFetchData<VersionedFileData>($"SELECT * FROM VersionedFileData WHERE IsRootFile=0 AND FileId IN ({string.Join(", ", nonExistentBackedupFiles.Select(n => n.Id))})");
                        foreach (var vsFile in vsFiles)
                        {
                            vsFile.IsDeleted = true;
                        }
                        await FetchUpdateVersionFileData(vsFiles);

                        await FetchRemoveFileData(nonExistentRemoveFiles);
                        await FetchUpdateFileData(nonExistentBackedupFiles);

                        // Files found on disk again after being marked deleted are restored. Both
                        // deletion flags and dates are cleared, and the icon returns to 3, the
                        // value NewFileData gives new files.
                        foreach (var existentFile in existentFiles)
                        {
                            existentFile.IsDeleted = false;
                            existentFile.CompletelyRemoved = false;
                            existentFile.Icon = 3;
                            existentFile.CompletelyRemovedDate = null;
                            existentFile.DeletionDate = null;
                        }
                        await FetchUpdateFileData(existentFiles);

                        List<Models.Backup> nonExistentBackedupBackups = new List<Models.Backup>();
                        List<Models.Backup> nonExistentRemoveBackups = new List<Models.Backup>();


                        // The same IsBackedup split is applied to folders. Soft-deleted folders
                        // get Icon 2 rather than the file value 5.
                        foreach (var nonExistentBackup in nonExistentBackups)
                        {
                            if (nonExistentBackup.IsBackedup)
                            {
                                nonExistentBackup.IsDeleted = true;
                                nonExistentBackup.Icon = 2;
                                nonExistentBackup.DeletionDate = DateTime.Now;
                                nonExistentBackedupBackups.Add(nonExistentBackup);
                            }
                            else
                            {
                                nonExistentRemoveBackups.Add(nonExistentBackup);
                            }
                        }

                        await FetchRemoveBackupData(nonExistentRemoveBackups);
                        await FetchUpdateBackupData(nonExistentBackedupBackups);

                        // Reappeared folders are restored the same way, with the default icon from
                        // the enum.
                        foreach (var existentBackup in existentBackups)
                        {
                            existentBackup.IsDeleted = false;
                            existentBackup.CompletelyRemoved = false;
                            existentBackup.Icon = (int)Enums.IconIndex.Default;
                            existentBackup.DeletionDate = null;
                            existentBackup.CompletelyRemovedDate = null;
                        }
                        await FetchUpdateBackupData(existentBackups);

                        List<VersionedFileData> updateVsFiles = new List<VersionedFileData>();
                        List<SubFile> notBackedupFiles = new List<SubFile>();
                        List<SubFile> backedupFiles = new List<SubFile>();

                        // Each file recorded under another root whose path now lies inside this
                        // root is re-homed. Its remote location is rebuilt from this root's
                        // BackedupPath and the file's folder path relative to the root.
                        foreach (var oldRootFile in oldRootFiles)
                        {
                            var subPath = Path.GetDirectoryName(oldRootFile.Path);

                            // Turns the file's folder into a path relative to the root with
                            // forward slashes. Example: root "C:\Data" and folder "C:\Data\A\B"
                            // give "A/B". A file directly in the root gives "", and the remote
                            // path is then the root's own.
                            string relativePath = subPath.Substring(backup.Path.Length).Replace("\\", "/");
                            // Substring keeps the separator that follows the root path, so a
                            // nested folder's relative path starts with a slash that is stripped
                            // here.
                            if (relativePath.StartsWith("/"))
                            {
                                relativePath = relativePath.Substring(1);
                            }

                            if (relativePath.EndsWith("/"))
                            {
                                relativePath = relativePath.Substring(0, relativePath.Length - 1);
                            }

                            // Example: BackedupPath "/Data" with relativePath "A/B" gives
                            // "/Data/A/B". With an empty relativePath it stays "/Data".
                            string newRemotePath = relativePath == "" ? backup.BackedupPath : backup.BackedupPath + "/" + relativePath;

                            // Every stored version of the moved file is pointed at the new root.
                            // RemoteFolder becomes the root Id followed by the new remote path.
                            // RemotePath adds the version name and the file's extension. Example:
                            // root Id 7, path "/Data/A", version "v2" of "x.txt" give "/7/Data/A"
                            // and "/7/Data/A/v2.txt".
                            var movedFileVersions = _localSql.ExecuteQueryAndFetchData<VersionedFileData>($"SELECT * FROM {nameof(VersionedFileData)} WHERE FileId={oldRootFile.Id} AND IsRootFile=0");
                            foreach (var vsFile in movedFileVersions)
                            {
                                var extension = Path.GetExtension(vsFile.Name);
                                vsFile.RootId = backup.Id;
                                vsFile.RemoteFolder = $"/{backup.Id}{newRemotePath}";
                                vsFile.RemotePath = $"/{backup.Id}{newRemotePath}/{vsFile.VersionName}{extension}";
                                updateVsFiles.Add(vsFile);
                            }


                            // Only the root link and the remote path change here, and FolderId
                            // keeps its old value. Example: "/Data/A" and "x.txt" give
                            // BackedupPath "/Data/A/x.txt".
                            oldRootFile.RootFolderId = backup.Id;
                            oldRootFile.BackedupPath = newRemotePath + "/" + oldRootFile.Name;

                            // Backed-up moved files are saved through the backed-up update call.
                            // They also trigger FolderHierarchyUpdate with their folder Id and
                            // last backup time. The other moved files take the plain update.
                            if (oldRootFile.IsBackedup)
                            {
                                backedupFiles.Add(oldRootFile);
                                FolderHierarchyUpdate(oldRootFile.FolderId, oldRootFile.LastBackup);
                            }
                            else
                            {
                                notBackedupFiles.Add(oldRootFile);
                            }

                        }

                        await FetchUpdateVersionFileData(updateVsFiles);
                        await FetchBackedupUpdateFileData(backedupFiles);
                        await FetchUpdateFileData(notBackedupFiles);
                    }
                }


                // After all roots are handled, deletion is cascaded from every soft-deleted
                // directory root, including roots soft-deleted earlier in this same pass.
                var deletedBackups = _localSql.ExecuteQueryAndFetchData<Models.Backup>($"SELECT * FROM {nameof(Models.Backup)} WHERE UstId=0 AND IsDeleted=1 AND FileAttribute={(int)FileAttributes.Directory}");
                foreach (var deletedBackup in deletedBackups)
                {
                    // The recursive query starts at the deleted root and keeps adding rows whose
                    // UstId is an Id already collected. The UstId != Id condition stops a row that
                    // names itself as its parent from being added again in every round. Only rows
                    // not yet deleted are returned, so the root itself (already IsDeleted=1) is
                    // filtered out.
                    var folderQuery = $@"WITH RECURSIVE FolderTree AS (
    -- Başlangıç noktası olarak belirtilen klasörü de dahil ediyoruz.
    SELECT
        b.*
    FROM
        {nameof(Models.Backup)} b
    WHERE
        b.Id = {deletedBackup.Id}  -- Başlangıç klasörünü de dahil etmek için bu satırı değiştirdik.

    UNION ALL

    -- Kendisinin UstId'si olan tüm alt klasörleri ekliyoruz.
    SELECT
        b.*
    FROM
        {nameof(Models.Backup)} b
    INNER JOIN
        FolderTree pp ON b.UstId = pp.Id
    WHERE 
        b.UstId != b.Id
)
SELECT * FROM FolderTree WHERE IsDeleted=0";

                    var folders = _localSql.ExecuteQueryAndFetchData<Models.Backup>(folderQuery);
                    // Files are matched by RootFolderId rather than through the folder tree, so
                    // every live file of the root is caught at any depth.
                    var files = _localSql.ExecuteQueryAndFetchData<SubFile>($"SELECT * FROM {nameof(SubFile)} WHERE RootFolderId={deletedBackup.Id} AND IsDeleted=0");

                    foreach (var folder in folders)
                    {
                        folder.IsDeleted = true;
                        folder.Icon = 2;
                        folder.DeletionDate = DateTime.Now;
                    }

                    foreach (var subFile in files)
                    {
                        subFile.IsDeleted = true;
                        subFile.Icon = 5;
                        subFile.DeletionDate = DateTime.Now;
                    }

                    await FetchUpdateFileData(files);
                    await FetchUpdateBackupData(folders);
                }

                // Versions whose owner is gone are flagged deleted here. Non-root versions qualify
                // when their SubFile row is missing or deleted. Root versions qualify when their
                // Backup row is missing or deleted. Versions already deleted are excluded, so
                // later passes do not pick them up again.
                List<VersionedFileData> vsData = new List<VersionedFileData>();
                string filesVsQuery = "SELECT * FROM VersionedFileData WHERE IsRootFile=0 AND IsDeleted=0 AND (FileId NOT IN (SELECT Id FROM SubFile) OR FileId IN (SELECT Id FROM SubFile WHERE IsDeleted=1))";
                string backupVsQuery = "SELECT * FROM VersionedFileData WHERE IsRootFile=1 AND IsDeleted=0 AND (RootId NOT IN (SELECT Id FROM Backup) OR RootId IN (SELECT Id FROM Backup WHERE IsDeleted=1))";


                var filesVs = _localSql.ExecuteQueryAndFetchData<VersionedFileData>(filesVsQuery);
                var backupsVs = _localSql.ExecuteQueryAndFetchData<VersionedFileData>(backupVsQuery);

                vsData.AddRange(filesVs);
                vsData.AddRange(backupsVs);

                foreach (var versionedFileData in vsData)
                {
                    versionedFileData.IsDeleted = true;
                }

                await FetchUpdateVersionFileData(vsData);

                // RootList changes ListView controls, so it is run on the form's UI thread through
                // Invoke.
                Invoke(new Action(RootList));
            }
            catch (Exception e)
            {
                string eMessage = Helper.GetExceptionInner(e);
                Client.SetLog(Enums.LogType.Error, $"Dosya Taramada Hata Olustu! ({eMessage})", true);
            }

            await Task.Delay(5000);
        }

        /// <summary>
        /// Compares what is on disk under one folder root with its Backup and SubFile rows, and
        /// appends the differences to the caller's lists. Each half loads disk paths into a
        /// one-column temp table and lets SQL joins do the comparison, folders first and then
        /// files. If the root directory does not exist, both temp tables stay empty. Every live
        /// record under the root then lands in a missing list, and nothing counts as new.
        /// </summary>
        private async Task TraverseFileSystem(Models.Backup backup, List<string> newBackupData, List<string> newFilesData, List<Models.Backup> nonExistentBackups, List<SubFile> nonExistentFiles, List<Models.Backup> existentBackups, List<SubFile> existentFiles, List<SubFile> oldRootFiles)
        {
            // Paths are inserted 100 per statement. Example: 250 folders grouped by index / 100
            // form groups 0, 1 and 2 holding 100, 100 and 50 paths. That makes three INSERT
            // statements.
            var batchSize = 100;

            {
                #region Backup Folders
                var tempTableName = "tempBackupPaths";

                // Each temp table is created and dropped within a single call. Because the names
                // are fixed, a table left over after a failed call is dropped before the next
                // CREATE.
                await _localSql.ExecuteNonQueryAsync("DROP TABLE IF EXISTS " + tempTableName, true);
                await _localSql.ExecuteNonQueryAsync("CREATE TEMP TABLE " + tempTableName + " (Path TEXT)", true);
                if (Directory.Exists(backup.Path))
                {
                    // With AllDirectories, GetDirectories returns every nested folder but not
                    // backup.Path itself. A folder that cannot be read makes it throw, which ends
                    // the pass in the caller's catch.
                    var allDirs = Directory.GetDirectories(backup.Path, "*", SearchOption.AllDirectories);

                    var batches = allDirs.Select((item, index) => new { item, index })
                                        .GroupBy(x => x.index / batchSize)
                                        .Select(group => group.Select(x => x.item).ToList())
                                        .ToList();

                    // Each single quote is doubled, so a path such as "C:\It's" stays a single SQL
                    // string literal. Each path becomes ('path'), and a batch's rows are joined
                    // with commas into one multi-row VALUES list.
                    foreach (var values in batches.Select(batch => string.Join(", ", batch.Select(p => $"('{p.Replace("'", "''")}')"))))
                    {
                        await _localSql.ExecuteNonQueryAsync("INSERT INTO " + tempTableName + " VALUES " + values, true);
                    }
                }

                // Walks the root's folder tree, starting from its direct children (UstId equal to
                // the root Id). It returns live folders whose path is absent from the temp table,
                // which are the folders that vanished from disk.
                string nonExistingBackupsQuery = $@"WITH RECURSIVE FolderTree AS (
    -- Başlangıç noktası olarak en üst klasörü seçiyoruz.
    SELECT
        b.*
    FROM
        {nameof(Models.Backup)} b
    WHERE
        b.UstId = {backup.Id}  -- En üst klasörün UstId'si kendisiyle aynı olacaktır.

    UNION ALL

    -- Kendisinin UstId'si olan tüm alt klasörleri ekliyoruz.
    SELECT
        b.*
    FROM
        {nameof(Models.Backup)} b
    INNER JOIN
        FolderTree pp ON b.UstId = pp.Id
    WHERE 
        b.UstId != b.Id
)
SELECT b.* FROM FolderTree b LEFT JOIN {tempTableName} t ON t.Path = b.Path WHERE t.Path IS NULL AND b.IsDeleted=0";

                // Uses the same tree with the opposite test: folders that are on disk again but
                // still marked deleted, which the caller restores.
                string existingBackupsQuery = $@"WITH RECURSIVE FolderTree AS (
    -- Başlangıç noktası olarak en üst klasörü seçiyoruz.
    SELECT
        b.*
    FROM
        {nameof(Models.Backup)} b
    WHERE
        b.UstId = {backup.Id}  -- En üst klasörün UstId'si kendisiyle aynı olacaktır.

    UNION ALL

    -- Kendisinin UstId'si olan tüm alt klasörleri ekliyoruz.
    SELECT
        b.*
    FROM
        {nameof(Models.Backup)} b
    INNER JOIN
        FolderTree pp ON b.UstId = pp.Id
    WHERE 
        b.UstId != b.Id
)
SELECT b.* FROM FolderTree b LEFT JOIN {tempTableName} t ON t.Path = b.Path WHERE t.Path IS NOT NULL AND b.IsDeleted=1";

                // A folder counts as new when no Backup row anywhere in the table has its path,
                // not just under this root.
                string newBackupsQuery = "SELECT t.Path FROM " + tempTableName + " t LEFT JOIN Backup b ON t.Path = b.Path WHERE b.Path IS NULL";

                List<string> newBackups = await _localSql.QueryResults(newBackupsQuery);
                List<Models.Backup> nonBackups = _localSql.ExecuteQueryAndFetchData<Models.Backup>(nonExistingBackupsQuery);
                List<Models.Backup> existBackups = _localSql.ExecuteQueryAndFetchData<Models.Backup>(existingBackupsQuery);

                existentBackups.AddRange(existBackups);
                newBackupData.AddRange(newBackups);
                nonExistentBackups.AddRange(nonBackups);

                await _localSql.ExecuteNonQueryAsync("DROP TABLE " + tempTableName, true);
                #endregion
            }
            {
                string tempTableName;
                #region Backup Files
                {
                    tempTableName = "tempFilePaths";

                    await _localSql.ExecuteNonQueryAsync("DROP TABLE IF EXISTS " + tempTableName, true);
                    await _localSql.ExecuteNonQueryAsync("CREATE TEMP TABLE " + tempTableName + " (Path TEXT)", true);

                    // The extension list matters only when BackupWithExtension is not All.
                    string[] extensions = backup.GetExtensions();

                    if (Directory.Exists(backup.Path))
                    {
                        string[] allFiles;

                        if (backup.BackupWithExtension == Enums.BackupWithExtension.All)
                        {
                            allFiles = Directory.GetFiles(backup.Path, "*", SearchOption.AllDirectories).ToArray();
                        }
                        else
                        {
                            // The extension match ignores case, so ".JPG" is matched by ".jpg".
                            allFiles = Directory.GetFiles(backup.Path, "*", SearchOption.AllDirectories).Where(file => extensions.Any(e => Path.GetExtension(file).Equals(e, StringComparison.OrdinalIgnoreCase))).ToArray();
                        }

                        var batches = allFiles.Select((item, index) => new { item, index })
                                          .GroupBy(x => x.index / batchSize)
                                          .Select(group => group.Select(x => x.item).ToList())
                                          .ToList();

                        foreach (var values in batches.Select(batch => string.Join(", ", batch.Select(p => $"('{p.Replace("'", "''")}')"))))
                        {
                            await _localSql.ExecuteNonQueryAsync("INSERT INTO " + tempTableName + " VALUES " + values, true);
                        }
                    }

                }

                // A file counts as new when no SubFile row has its path under any root. Files
                // already known under another root are caught by the moved-file query below
                // instead.
                string newFilesQuery = "SELECT t.Path FROM " + tempTableName + " t LEFT JOIN SubFile b ON t.Path = b.Path WHERE b.Path IS NULL";
                // Finds live files of this root that are no longer on disk. The next query finds
                // deleted files of this root that are on disk again.
                string nonExistentFilesQuery = $@"SELECT b.* FROM SubFile b LEFT JOIN {tempTableName} t ON t.Path = b.Path WHERE t.Path IS NULL AND b.RootFolderId={backup.Id} AND b.IsDeleted=0";
                string existentFilesQuery = $@"SELECT b.* FROM SubFile b LEFT JOIN {tempTableName} t ON t.Path = b.Path WHERE t.Path IS NOT NULL AND b.RootFolderId={backup.Id} AND b.IsDeleted=1";
                // Picks up files recorded under another root whose path now lies under this root,
                // either found on disk or matching the root path plus a separator as a LIKE
                // prefix. These are the moved files re-linked to this backup below.
                string oldRootChangeFilesQuery = $@"SELECT b.* FROM SubFile b LEFT JOIN {tempTableName} t ON t.Path = b.Path WHERE (t.Path IS NOT NULL OR b.Path LIKE '{backup.Path?.Replace("'", "''")}{Path.DirectorySeparatorChar}%') AND b.RootFolderId!={backup.Id}";


                List<string> newFiles = await _localSql.QueryResults(newFilesQuery);
                List<SubFile> nonFiles = _localSql.ExecuteQueryAndFetchData<SubFile>(nonExistentFilesQuery);
                List<SubFile> existFiles = _localSql.ExecuteQueryAndFetchData<SubFile>(existentFilesQuery);
                List<SubFile> oldRootChangeFiles = _localSql.ExecuteQueryAndFetchData<SubFile>(oldRootChangeFilesQuery);

                existentFiles.AddRange(existFiles);
                newFilesData.AddRange(newFiles);
                nonExistentFiles.AddRange(nonFiles);
                oldRootFiles.AddRange(oldRootChangeFiles);

                await _localSql.ExecuteNonQueryAsync("DROP TABLE " + tempTableName, true);
                #endregion
            }

        }

        /// <summary>
        /// Builds unsaved Backup records for folder paths under a root. Each record gets the
        /// folder's name, its full path, the write time rounded by Helper.RoundMilliSecond and
        /// IsBackedup false. Its remote path is "/" plus the root's name plus the rest of the path
        /// with forward slashes. Example: root Name "Data", Path "C:\Data", folder "C:\Data\A\B"
        /// gives "/Data/A/B". Each path must start with rootDirectory.Path, because that many
        /// characters are cut off.
        /// </summary>
        private List<Models.Backup> NewBackupData(string[] directories, Models.Backup rootDirectory)
        {
            return directories.Select(dir => new
            {
                dir,
                relativePath = "/" + rootDirectory.Name + dir.Substring(rootDirectory.Path.Length).Replace('\\', '/'),
            }).Select(b => new
            {
                b.dir,
                b.relativePath,
                info = new DirectoryInfo(b.dir)
            }).Select(b => new Models.Backup()
            {
                Name = b.info.Name,
                Path = b.info.FullName,
                BackedupPath = b.relativePath,
                FileAttribute = FileAttributes.Directory,
                IsBackedup = false,
                LastModifyDate = Helper.RoundMilliSecond(b.info.LastWriteTime),
                Icon = (int)Enums.IconIndex.Default
            }).ToList();
        }

        /// <summary>
        /// Builds unsaved SubFile records for file paths under a root, including each file's parent
        /// folder Id from the Backup table. The distinct parent directories go into a temp table,
        /// and a LEFT JOIN on path against Backup yields a path-to-Id map. If a file's folder is
        /// not in the map, TryGetValue leaves folderId at 0. The remote path follows the
        /// NewBackupData rule: "C:\Data\A\x.txt" under root "Data" at "C:\Data" gives
        /// "/Data/A/x.txt".
        /// </summary>
        private async Task<List<SubFile>> NewFileData(string[] files, Models.Backup rootDirectory)
        {
            // Distinct keeps one row per folder, however many files that folder holds.
            List<string> directories = files.Select(Path.GetDirectoryName).Distinct().ToList();

            var tempTableName = "tempDirectories";

            await _localSql.ExecuteNonQueryAsync("DROP TABLE IF EXISTS " + tempTableName, true);
            await _localSql.ExecuteNonQueryAsync("CREATE TEMP TABLE " + tempTableName + " (Path TEXT)", true);


            // string.Join over a one-element array yields just ('path'), so each directory gets
            // its own INSERT rather than a batch. Quotes are doubled as in TraverseFileSystem.
            foreach (var values in directories.Select(dir => string.Join(", ", new[] { $"('{dir?.Replace("'", "''")}')" })))
            {
                await _localSql.ExecuteNonQueryAsync("INSERT INTO " + tempTableName + " VALUES " + values, true);
            }

            var query = "SELECT b.Id, t.Path FROM " + tempTableName + " t LEFT JOIN Backup b ON t.Path = b.Path";

            Dictionary<string, int> directoryMap = await _localSql.QueryResultsToDictionary(query);

            List<SubFile> subFiles = files.Select(file =>
            {
                // FileInfo reads the size and last write time from disk at this point, so a file
                // deleted since the scan makes Length throw.
                var f = new FileInfo(file);
                string relativePath = "/" + rootDirectory.Name + file.Substring(rootDirectory.Path.Length).Replace('\\', '/');
                directoryMap.TryGetValue(Path.GetDirectoryName(f.FullName), out var folderId);

                return new SubFile()
                {
                    Name = f.Name,
                    Path = f.FullName,
                    Size = f.Length,
                    FolderId = folderId,
                    RootFolderId = rootDirectory.Id,
                    BackedupPath = relativePath,
                    FileAttribute = FileAttributes.Archive,
                    IsBackedup = false,
                    LastModifyDate = Helper.RoundMilliSecond(f.LastWriteTime),
                    Icon = 3
                };
            }).ToList();

            await _localSql.ExecuteNonQueryAsync("DROP TABLE " + tempTableName, true);

            return subFiles;
        }

        /// <summary>
        /// Rebuilds both root lists from every root row, deleted or not. Each root gets two
        /// separate ListViewItem objects, because one item cannot belong to two ListView controls
        /// at once. A root with at least one deleted file goes to the trash list, and also to the
        /// folder list if the root itself is live. Any other root goes to exactly one list, chosen
        /// by its own IsDeleted flag. If the count query throws, that root is skipped and the
        /// remaining roots are still listed.
        /// </summary>
        private void RootList()
        {
            listViewFolders.Items.Clear();
            listViewFolderTrash.Items.Clear();

            var results = _localSql.ExecuteQueryAndFetchData<Models.Backup>("SELECT * FROM Backup WHERE UstId=0");

            foreach (var backup in results)
            {
                ListViewItem trashItem = new ListViewItem
                {
                    Text = backup.Name,
                    ToolTipText = backup.Path,
                    ImageIndex = backup.Icon,
                    Tag = backup
                };

                ListViewItem folderItem = new ListViewItem
                {
                    Text = backup.Name,
                    ToolTipText = backup.Path,
                    ImageIndex = backup.Icon,
                    Tag = backup
                };
                try
                {
                    string query = $"SELECT COUNT(*) FROM {nameof(SubFile)} WHERE RootFolderId = {backup.Id} AND IsDeleted = 1";
                    bool exist = _localSql.CheckIfExists(query);

                    if (exist)
                    {
                        listViewFolderTrash.Items.Add(trashItem);
                        if (!backup.IsDeleted)
                            listViewFolders.Items.Add(folderItem);
                    }
                    else
                    {
                        if (!backup.IsDeleted)
                            listViewFolders.Items.Add(folderItem);
                        else
                            listViewFolderTrash.Items.Add(trashItem);
                    }
                }
                catch (Exception)
                {

                }
            }

            // The refresh menu item and toolbar button are enabled and shown again only after both
            // lists are rebuilt.
            lvCtxMenuItemYenile.Enabled = true;
            tsBtnRefresh.Enabled = true;
            tsBtnRefresh.Visible = true;
        }
    }
}

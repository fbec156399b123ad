/*
 * Uploads changed local files to an FTP server during a backup pass and keeps the local SQLite
 * records and on-screen progress in step with it. ProcessBackupLoadData walks each backup entry.
 * Folder entries find changed files by joining a temporary table of the current disk listing
 * against SubFile rows. Single-file entries compare write time, size and the backed-up flag in
 * memory. For versioned backups, the remote copy of an already backed-up file is first moved to a
 * version path requested through Client, and the upload runs only after that move succeeds. The
 * other three methods wrap errors and register newly found paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using Serilog.Extensions.Logging;
using Serilog;
using Microsoft.Extensions.Logging;
using FluentFTP;
using SybeFen.Functions.Enums;
using static SybeFen.Functions.FtpHelper;
using static SybeFen.Functions.Helper;
using static SybeFen.Functions.Ftp.FtpConfig;
using SybeFen.Models;
using SybeFen.Functions;
using SybeFen.Functions.SQLite;
using SybeFen.Functions.Ftp;

namespace SybeFen
{
    public partial class CloudService : Form
    {
        /// <summary>
        /// Handles results in order, one FTP connection per folder or per changed single file. The
        /// token goes to the connect, move, upload and disconnect calls and to the Client requests.
        /// Progress is shared through _checkedFolder, _checkFiles and _checkedFiles and shown in
        /// lblproc1, lblproc2 and progressFtpBackup; the counters and controls are reset once every
        /// entry has been handled.
        /// </summary>
        async Task ProcessBackupLoadData(List<Backup> results, CancellationToken token = default)
        {
            foreach (var result in results)
            {
                // A true CheckDirectory means the entry is a folder whose whole tree is scanned. A
                // false one means a single file, handled in the else branch. A folder that no
                // longer exists is skipped without any log.
                if (result.CheckDirectory)
                {
                    if (result.DirectoryExists)
                    {
                        // FileInfo.Extension includes the leading dot, so a file a.TXT matches a
                        // configured ".txt" but not "txt".
                        var extensions = result.GetExtensions();

                        // With BackupWithExtension.All every file in the tree is taken; otherwise
                        // only files whose extension equals one of the configured ones, in any case.
                        // Write times are rounded so they match the stored LastModifyDate values.
                        var files = result.BackupWithExtension == BackupWithExtension.All ? result.DirectoryInfo().GetFiles("*", SearchOption.AllDirectories).Select(f => new { FullName = f.FullName, LastWriteTime = f.LastWriteTime.RoundMilliSecond(), Length = f.Length }).ToList() : result.DirectoryInfo().GetFiles("*", SearchOption.AllDirectories).Where(file => extensions.Any(e => file.Extension.Equals(e, StringComparison.OrdinalIgnoreCase))).Select(f => new { FullName = f.FullName, LastWriteTime = f.LastWriteTime.RoundMilliSecond(), Length = f.Length }).ToList();

                        var dbFiles = new List<SubFile> { };

                        // The name is fixed, so the CREATE and DROP below must stay paired around
                        // the query; creating it again before the DROP would fail.
                        string tempTableName = "tempGetBackupFiles";

                        // A TEMP table exists only for the current SQLite connection. Its columns
                        // mirror the SubFile columns compared in the query.
                        await _localSql.ExecuteNonQueryAsync($"CREATE TEMP TABLE {tempTableName} (Path TEXT, LastModifyDate TEXT, Size INTEGER)");
                        // Each element is one parenthesised row, and the Join is given that single
                        // string, so one INSERT runs per file. Single quotes are doubled to keep
                        // the literal closed, e.g. C:\it's\a.txt becomes 'C:\it''s\a.txt'. The
                        // write time is stored as text to the second.
                        foreach (var values in files.Select(file => string.Join(", ", $"('{file.FullName.Replace("'", "''")}', '{file.LastWriteTime:yyyy-MM-dd HH:mm:ss}', {file.Length})")))
                        {
                            await _localSql.ExecuteNonQueryAsync($"INSERT INTO {tempTableName} VALUES {values}");
                        }
                        // The condition on b.RootFolderId drops rows with no SubFile match, so
                        // only files already recorded under this root come back. Of those, a row
                        // is returned when the stored date text or size differs, or when it was
                        // never backed up; an unchanged file with IsBackedup=0 is still returned.
                        string query = $@"SELECT * FROM {tempTableName} t LEFT JOIN SubFile b ON t.Path = b.Path WHERE b.RootFolderId={result.Id} AND (b.LastModifyDate!=t.LastModifyDate OR b.Size!=t.Size OR b.IsBackedup=0)";
                        dbFiles.AddRange(_localSql.ExecuteQueryAndFetchData<SubFile>(query));
                        await _localSql.ExecuteNonQueryAsync($"DROP TABLE {tempTableName}");

                        // One connection serves every changed file of this folder and is disposed
                        // when the using block ends.
                        using (AsyncFtpClient conn = new AsyncFtpClient())
                        {
                            conn.ConfigureConnection();
                            await conn.Connect(token);

                            // _checkFiles is the number of changed rows and _checkedFiles counts
                            // them off as the loop advances.
                            _checkedFolder = $"{result.Name} Yedekleniyor...";
                            _checkFiles = dbFiles.Count;
                            _checkedFiles = 0;
                            int successFile = 0, successVsFile = 0;

                            // Rows are filtered by FileExists, so records whose local file is gone
                            // are not uploaded.
                            foreach (var file in dbFiles.Where(f => f.FileExists))
                            {
                                // Label updates use Invoke and wait until the UI thread applies
                                // them, while the bar value is queued with BeginInvoke. The
                                // foreach variable is captured per iteration, so the size text
                                // belongs to the file being sent.
                                var progress = new Progress<FtpProgress>(p =>
                                {
                                    // When the cast progress reaches 100 (a percentage), the labels
                                    // and bar are reset to their idle text instead of showing paths
                                    // and speed.
                                    if ((int)p.Progress == 100)
                                    {
                                        lblproc1.Invoke(new MethodInvoker(() =>
                                        {
                                            lblproc1.Text = "/__________ --> /__________";
                                        }));
                                        lblproc2.Invoke(new MethodInvoker(() =>
                                        {
                                            lblproc2.Text = "00 MB - 00 MB/s - --:--:--";
                                        }));
                                        this.BeginInvoke(new Action<int>((value) => progressFtpBackup.Value = value), 0);
                                    }
                                    else
                                    {
                                        lblproc1.Invoke(new MethodInvoker(() =>
                                        {
                                            lblproc1.Text = $"{p.LocalPath} --> {p.RemotePath}";
                                        }));
                                        lblproc2.Invoke(new MethodInvoker(() =>
                                        {
                                            lblproc2.Text = $"{file.Size.FormatBytes()} - {p.TransferSpeedToString()} - {p.ETA}";
                                        }));
                                        this.BeginInvoke(new Action<int>((value) => progressFtpBackup.Value = value), (int)p.Progress);
                                    }
                                });

                                // BackedupPath is appended without a separator, so it is expected
                                // to start with '/'. For RootFolderId 7 and "/docs/a.txt":
                                // parcalar is ["", "docs", "a.txt"], Take(2) joins to "/docs",
                                // remoteDir is "/7/docs" and fileRemotePath is "/7/docs/a.txt".
                                var parcalar = file.BackedupPath.Split('/');
                                string remoteDir = $"/{file.RootFolderId}" + string.Join('/'.ToString(), parcalar.Take(parcalar.Length - 1));
                                string fileRemotePath = $"/{file.RootFolderId}{file.BackedupPath}";

                                // Versioning applies only to files already backed up; a first
                                // upload has no remote copy to preserve.
                                if (result.BackupTypeId == BackupTypes.WithVersion)
                                {
                                    if (file.IsBackedup)
                                    {
                                        VersionedFileData version = null;

                                        // Version records of this file, oldest first.
                                        List<VersionedFileData> dbVersions = _localSql.ExecuteQueryAndFetchData<VersionedFileData>($"SELECT * FROM VersionedFileData WHERE FileId={file.Id} ORDER BY CreatedDate");

                                        // With five or more versions that are all moved, the
                                        // oldest is removed first. A successful removal plus the
                                        // new version keeps the count at five; version stays null
                                        // here, so a new record is requested below.
                                        if (dbVersions.Count >= 5 && dbVersions.All(v => v.IsMoved))
                                        {
                                            var deleteVersion = dbVersions.OrderBy(x => x.CreatedDate).First();

                                            // The removal runs in three steps: the Client record,
                                            // then the FTP file, then the local row. Each step
                                            // runs only if the previous one succeeded, so a
                                            // failure keeps the local row and a later pass picks
                                            // the same oldest version again.
                                            var response = await Client.SendAsync<VersionedFileData>("RemoveVersionFile", new List<VersionedFileData> { deleteVersion }, token);

                                            if (response.isSuccess)
                                            {
                                                bool removeVersionFileSuccess = await FtpConnection.DeleteFile(deleteVersion.RemotePath);

                                                if (removeVersionFileSuccess)
                                                {
                                                    await _localSql.ExecuteNonQueryAsync($"DELETE FROM VersionedFileData WHERE Id={deleteVersion.Id}");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // An unmoved record, such as one whose move failed in
                                            // an earlier pass, is reused instead of requesting
                                            // another.
                                            if (dbVersions.Any(v => v.IsMoved == false)) version = dbVersions.First(v => v.IsMoved == false);
                                        }


                                        if (version == null)
                                        {
                                            // The new record carries the RemotePath to move to. It
                                            // is saved locally at once, so if the move fails the
                                            // query above finds it as unmoved next time.
                                            var versionResult = await Client.SendAsync<VersionedFileData>("CreateVersionFile", file, token);

                                            if (versionResult.isSuccess)
                                            {
                                                version = versionResult.Item1;
                                                _localSql.InsertOrUpdateData(new List<VersionedFileData> { version });
                                            }
                                        }



                                        if (version != null)
                                        {
                                            // The move runs on the same connection. On success the
                                            // version is only queued in _updateVersionFiles; its
                                            // local row is not rewritten here.
                                            bool moveFileSuccess = await FtpConnection.MoveFile(fileRemotePath, version.RemotePath, conn, token);

                                            if (moveFileSuccess)
                                            {
                                                successVsFile++;
                                                version.BackupDate = DateTime.Now;
                                                version.IsMoved = true;
                                                _updateVersionFiles.Add(version);
                                            }
                                        }

                                        // Without a moved copy the upload would overwrite the
                                        // current remote copy, so the file waits for the next pass.
                                        if (version?.IsMoved != true)
                                        {
                                            _checkedFiles++;
                                            continue;
                                        }

                                        version = null;
                                    }
                                }

                                // The parent directory is created before the transfer.
                                await FtpConnection.CreateDirectory(remoteDir, conn, token);

                                bool uploadSuccess;

                                // The threshold is 104,857,600 bytes, so a file of exactly 100 MB
                                // still goes through Upload. Size is the value fetched by the
                                // query, not a fresh disk read.
                                if (file.Size > 100 * 1024 * 1024) // 100MB
                                {
                                    uploadSuccess = await FtpConnection.UploadLargeFile(file.Path, fileRemotePath, progress, conn, token);
                                }
                                else
                                {
                                    uploadSuccess = await FtpConnection.Upload(file.Path, fileRemotePath, progress, conn, token);
                                }

                                // Size and write time are re-read from disk so the next comparison
                                // sees the uploaded state. The record is collected in
                                // _backedupFiles rather than saved here. A failed upload leaves
                                // the record unchanged, so the same file is returned again on the
                                // next pass.
                                if (uploadSuccess)
                                {
                                    file.IsBackedup = true;
                                    file.LastBackup = DateTime.Now;
                                    file.Size = file.FileInfo().Length;
                                    file.LastModifyDate = file.FileInfo().LastWriteTime.RoundMilliSecond();
                                    file.IsDeleted = false;
                                    file.IsError = false;
                                    _backedupFiles.Add(file);
                                    FolderHierarchyUpdate(file.FolderId, DateTime.Now);
                                    successFile++;
                                }

                                _checkedFiles++;
                            }

                            // The success log is written only when at least one file was uploaded.
                            if (successFile > 0)
                            {
                                Client.SetLog(LogType.Success, $"{successFile} adet dosya yedeklendi!", true);
                            }

                            await conn.Disconnect(token);
                        }
                    }
                }
                else
                {
                    // A single-file entry whose file is missing is skipped.
                    if (result.FileExists)
                    {
                        var info = result.FileInfo();

                        // These are the same three checks the folder query makes, done here on the
                        // rounded DateTime instead of on formatted text.
                        if (info.LastWriteTime.RoundMilliSecond() != result.LastModifyDate || info.Length != result.Size || result.IsBackedup == false)
                        {
                            using (AsyncFtpClient conn = new AsyncFtpClient())
                            {
                                conn.ConfigureConnection();
                                await conn.Connect(token);

                                var progress = new Progress<FtpProgress>(p =>
                                {
                                    if ((int)p.Progress == 100)
                                    {
                                        lblproc1.Invoke(new MethodInvoker(() =>
                                        {
                                            lblproc1.Text = "/__________ --> /__________";
                                        }));
                                        lblproc2.Invoke(new MethodInvoker(() =>
                                        {
                                            lblproc2.Text = "00 MB - 00 MB/s - --:--:--";
                                        }));
                                        this.BeginInvoke(new Action<int>((value) => progressFtpBackup.Value = value), 0);
                                    }
                                    else
                                    {
                                        lblproc1.Invoke(new MethodInvoker(() =>
                                        {
                                            lblproc1.Text = $"{p.LocalPath} --> {p.RemotePath}";
                                        }));
                                        lblproc2.Invoke(new MethodInvoker(() =>
                                        {
                                            lblproc2.Text = $"{result.Size.FormatBytes()} - {p.TransferSpeedToString()} - {p.ETA}";
                                        }));
                                        this.BeginInvoke(new Action<int>((value) => progressFtpBackup.Value = value), (int)p.Progress);
                                    }
                                });

                                var parcalar = result.BackedupPath.Split('/');
                                // Here the remote root is the entry's own Id. For Id 12 and
                                // "/a.txt": parcalar is ["", "a.txt"], Take(1) joins to "",
                                // remoteDir is "/12" and fileRemotePath is "/12/a.txt".
                                string remoteDir = $"/{result.Id}" + string.Join('/'.ToString(), parcalar.Take(parcalar.Length - 1));
                                string fileRemotePath = $"/{result.Id}{result.BackedupPath}";

                                if (result.BackupTypeId == BackupTypes.WithVersion)
                                {
                                    if (result.IsBackedup)
                                    {
                                        VersionedFileData version = null;

                                        // Versions of a single-file entry are found by RootId with
                                        // IsRootFile=1 rather than by a file Id.
                                        List<VersionedFileData> dbVersions = _localSql.ExecuteQueryAndFetchData<VersionedFileData>($"SELECT * FROM VersionedFileData WHERE RootId={result.Id} AND IsRootFile=1 ORDER BY CreatedDate");

                                        if (dbVersions.Count >= 5 && dbVersions.All(v => v.IsMoved))
                                        {
                                            var deleteVersion = dbVersions.OrderBy(x => x.CreatedDate).First();

                                            var response = await Client.SendAsync<VersionedFileData>("RemoveVersionFile", new List<VersionedFileData> { deleteVersion }, token);

                                            if (response.isSuccess)
                                            {
                                                bool removeVersionFileSuccess = await FtpConnection.DeleteFile(deleteVersion.RemotePath);

                                                if (removeVersionFileSuccess)
                                                {
                                                    await _localSql.ExecuteNonQueryAsync($"DELETE FROM VersionedFileData WHERE Id={deleteVersion.Id}");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (dbVersions.Any(v => v.IsMoved == false)) version = dbVersions.First(v => v.IsMoved == false);
                                        }


                                        if (version == null)
                                        {
                                            // The request sends the Backup itself under the
                                            // CreateVersionBackupFile name.
                                            var versionResult = await Client.SendAsync<VersionedFileData>("CreateVersionBackupFile", result, token);

                                            if (versionResult.isSuccess)
                                            {
                                                version = versionResult.Item1;
                                                _localSql.InsertOrUpdateData(new List<VersionedFileData> { version });
                                            }
                                        }


                                        if (version != null)
                                        {
                                            bool moveFileSuccess = await FtpConnection.MoveFile(fileRemotePath, version.RemotePath, conn, token);

                                            if (moveFileSuccess)
                                            {
                                                version.BackupDate = DateTime.Now;
                                                version.IsMoved = true;
                                                _updateVersionFiles.Add(version);
                                            }
                                        }

                                        if (version?.IsMoved != true)
                                        {
                                            _checkedFiles++;
                                            // Here continue moves on to the next backup entry.
                                            // Leaving the using block disposes the connection
                                            // without the Disconnect call further down.
                                            continue;
                                        }

                                        version = null;
                                    }
                                }

                                await FtpConnection.CreateDirectory(remoteDir, conn, token);

                                bool uploadSuccess;

                                if (result.Size > 100 * 1024 * 1024) // 100MB
                                {
                                    uploadSuccess = await FtpConnection.UploadLargeFile(result.Path, fileRemotePath, progress, conn, token);
                                }
                                else
                                {
                                    uploadSuccess = await FtpConnection.Upload(result.Path, fileRemotePath, progress, conn, token);
                                }

                                if (uploadSuccess)
                                {
                                    result.IsBackedup = true;
                                    result.LastBackup = DateTime.Now;
                                    result.Size = result.FileInfo().Length;
                                    result.LastModifyDate = result.FileInfo().LastWriteTime.RoundMilliSecond();
                                    result.IsDeleted = false;
                                    result.IsError = false;
                                    // Unlike the folder branch, the updated entry is sent straight
                                    // to Client. It is written locally only if that request
                                    // succeeds; otherwise the local row keeps its old values.
                                    var response = await Client.SendAsync<Backup>("BackupUpdate", new List<Backup> { result }, token);
                                    if (response.isSuccess)
                                    {
                                        _localSql.InsertOrUpdateData(new List<Backup> { result });
                                    }
                                }

                                _checkedFiles++;
                                await conn.Disconnect(token);
                            }
                        }
                    }
                }

            }

            // This reset runs after every entry, even when nothing was uploaded, so the counters
            // and controls go back to their idle state.
            _checkFiles = 0;
            _checkedFiles = 0;
            lblproc1.Invoke(new MethodInvoker(() =>
            {
                lblproc1.Text = "/__________ --> /__________";
            }));
            lblproc2.Invoke(new MethodInvoker(() =>
            {
                lblproc2.Text = "00 MB - 00 MB/s - --:--:--";
            }));
            this.BeginInvoke(new Action<int>((value) => progressFtpBackup.Value = value), 0);
        }
        /// <summary>
        /// Awaits the action and catches every exception, cancellation included. The message is
        /// logged as an error through GetExceptionInner and not rethrown, so the caller carries on.
        /// </summary>
        async Task ExecuteWithErrorHandling(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (Exception e)
            {
                string eMessage = GetExceptionInner(e);
                Client.SetLog(LogType.Error, $"[ExecuteWithErrorHandling] ({eMessage})", true);
            }
        }
        /// <summary>
        /// An empty list does nothing. Otherwise the paths become Backup objects via NewBackupData,
        /// which are passed to FetchNewBackupData. The logged count is the number of paths given,
        /// not of records created.
        /// </summary>
        async Task ProcessAddNewBackupData(List<string> newBackupData, Backup backup)
        {
            if (newBackupData.Count > 0)
            {
                int datacount = newBackupData.Count;
                _checkedFolder = $"{datacount} adet yeni veri ekleniyor...";

                var backups = NewBackupData(newBackupData.ToArray(), backup);
                await FetchNewBackupData(backups);
                Client.SetLog(LogType.Info, $"{datacount} adet yeni klasör verisi eklendi.", true);
            }
        }
        /// <summary>
        /// Works the same way for file paths, except that NewFileData is awaited before
        /// FetchNewFileData; an empty list does nothing.
        /// </summary>
        async Task ProcessAddNewFileData(List<string> newFilesData, Backup backup)
        {
            if (newFilesData.Count > 0)
            {
                int datacount = newFilesData.Count;
                _checkedFolder = $"{datacount} adet yeni veri ekleniyor...";

                var files = await NewFileData(newFilesData.ToArray(), backup);
                await FetchNewFileData(files);
                Client.SetLog(LogType.Info, $"{datacount} adet yeni dosya verisi eklendi.", true);
            }
        }
    }
}

/*
 * Backs up a list of backup entries to an FTP server and keeps a remote server's records in step
 * with the local disk. Each entry is swapped for its cached instance in AllBackupData and then
 * handled in one of two ways. A folder entry goes through either its selected-extension files
 * only, or all of its nested folders followed by its own top-level files. A single-file entry is
 * handled on its own. A file that is new or whose cached size no longer matches the disk is only
 * registered with the server through "FileExists" in this pass; a matching file goes to the upload
 * step, where a WithVersion entry first moves the previous remote copy to a version path. Server
 * callbacks update the shared AllBackupData, AllFileData and AllVsFileData caches, _isBackupWork
 * prevents overlapping runs, and a count of successful uploads drives the closing notification and
 * log entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FluentFTP;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using SybeFen.Functions;
using SybeFen.Functions.SQLite.Enums;
using SybeFen.Models;
using System.Collections.Specialized;
using System.Globalization;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace SybeFen
{
    public partial class CloudService : Form
    {
        /// <summary>
        /// Because the attribute's error flag is true, any call to this method fails to compile,
        /// not just warns.
        /// </summary>
        [Obsolete("Function is deprecated", true)]
        private async Task FtpBackup(List<Backup> backups)
        {
            // The run starts only when four things hold: no run is active, the FTP check awaited
            // from Client succeeds, bgSubFileWork is idle and _networkStatus is set. Short-circuit
            // evaluation means IsWorkedFtp is awaited only when _isBackupWork is false. If any
            // condition fails, the method returns with no UI change, notification or log.
            if (!_isBackupWork && await Client.IsWorkedFtp() && !bgSubFileWork.IsBusy && _networkStatus)
            {
                // This flag stops a second run from starting while this one is awaiting. It is
                // cleared in the finally below, so an exception part-way through does not leave
                // it set.
                _isBackupWork = true;
                // This one collection is reused for every request and cleared before each one.
                // NameValueCollection.Add appends to an existing key instead of replacing it, so
                // without Clear a second "Path" would be sent as two comma-joined values.
                NameValueCollection param = new NameValueCollection();
                // Counts uploads that returned true, summed over every entry, folder and file in
                // this run.
                int sayac = 0;

                try
                {
                // Each requested Backup is replaced by the cached object that matches both Path
                // and Id, so the flag and icon changes made below land in the cache itself. Single
                // throws when there are zero matches or more than one; the finally then clears the
                // flag and the exception leaves the method.
                foreach (var backupData in backups.Select(item => AllBackupData.Single(x => x.Path == item.Path && x.Id == item.Id)))
                {
                    // A true CheckDirectory selects the folder branch; anything else is treated as
                    // a single file.
                    if (backupData.CheckDirectory)
                    {
                        // The DirectoryInfo is taken before the existence check and is used later
                        // for both the directory walk and the top-level file listing.
                        DirectoryInfo directoryInfo = backupData.DirectoryInfo();

                        if (!backupData.DirectoryExists)
                        {
                            continue;
                        }

                        // The remote folder is created before any file is uploaded into it.
                        await FtpConnection.CreateDirectory(backupData.BackedupPath);
                        // With SelectedExtension, only the files recorded in AllFileData under
                        // this root are considered, and the continue at the end of this block
                        // skips the nested-folder walk and the top-level file listing.
                        if (backupData.BackupWithExtension == Functions.Enums.BackupWithExtension.SelectedExtension)
                        {
                            // This call is awaited before the AllFileData query, and the query is
                            // deferred until the foreach runs, so it sees whatever that call has
                            // changed.
                            await ControlBackupWithExtension(backupData);
                            var backupFiles = AllFileData.Where(f => f.RootFolderId.Equals(backupData.Id));
                            // Only records whose file is on disk and that are not marked deleted
                            // are visited.
                            foreach (var subFile in backupFiles.Where(f => f.FileExists && !f.IsDeleted))
                            {
                                // This routes each file. When the cached Size differs from the
                                // disk length, or RootFolderId is 0, the file is re-registered and
                                // not uploaded in this pass. For example, cached Size 1000 against
                                // 1200 on disk goes to registration; the callback then stores 1200
                                // and the root Id, so the next run reaches the upload branch.
                                if (!(subFile.Size == subFile.FileInfo().Length && subFile.RootFolderId != 0) || subFile.IsDeleted)
                                {
                                    param.Clear();

                                    param.Add("Path", subFile.Path);
                                    param.Add("Name", subFile.Name);
                                    // The modify date is formatted with the current culture,
                                    // unlike backupDate, which goes through
                                    // Helper.DateCultureInfoTr.
                                    param.Add("LastModifyDate", subFile.FileInfo().LastWriteTime.ToString(CultureInfo.CurrentCulture));
                                    param.Add("Size", subFile.FileInfo().Length.ToString());
                                    param.Add("folderId", subFile.FolderId.ToString());

                                    // The callback runs only when the server answers. It copies
                                    // the disk values into the cached record, clears every
                                    // deletion marker on both the file and its root entry, and
                                    // ignores the response body.
                                    await Client.ServerReq("FileExists", param.ToFormUrlEncodedContent(), o =>
                                    {
                                        subFile.LastModifyDate = subFile.FileInfo().LastWriteTime;
                                        subFile.Size = subFile.FileInfo().Length;
                                        subFile.IsDeleted = false;
                                        subFile.CompletelyRemoved = false;
                                        subFile.CompletelyRemovedDate = null;
                                        // These icons for the file and for its folder are the
                                        // state markers the tree view uses after a
                                        // re-registration.
                                        subFile.Icon = (int)FileIcon.BackedUp;
                                        // Storing the root Id here means the RootFolderId != 0
                                        // part of the routing test passes next time, as long as
                                        // backupData.Id is not 0.
                                        subFile.RootFolderId = backupData.Id;

                                        backupData.IsDeleted = false;
                                        backupData.CompletelyRemoved = false;
                                        backupData.CompletelyRemovedDate = null;
                                        backupData.Icon = (int)Functions.Enums.IconIndex.Default;
                                        // _refreshControl stays false while the run is in progress
                                        // and is set back to true only after the loop ends.
                                        _refreshControl = false;
                                    });
                                }
                                else
                                {
                                    // Progress<T> posts its handler to the synchronization context
                                    // captured when it is constructed. When it is built on the
                                    // form's thread, the label and bar updates run on that thread.
                                    var progress = new Progress<FtpProgress>(p =>
                                    {
                                        // Progress is a percentage; at 100 the transfer is done and
                                        // the labels and the bar are reset instead of showing it.
                                        if ((int)p.Progress == 100)
                                        {
                                            lblproc1.Text = @"/__________ --> /__________";
                                            lblproc2.Text = @"00 MB - 00 MB/s - --:--:--";
                                            progressFtpBackup.Value = 0;
                                        }
                                        else
                                        {
                                            lblproc1.Text = $@"{p.LocalPath} --> {p.RemotePath}";
                                            // The size shown is the cached Size of the record, not
                                            // a byte count reported by the transfer.
                                            lblproc2.Text = $@"{Helper.FormatBytes(subFile.Size)} - {p.TransferSpeedToString()} - {p.ETA}";
                                            progressFtpBackup.Value = (int)p.Progress;
                                        }
                                    });

                                    // For Only entries this empty instance is never read. For
                                    // WithVersion entries it is replaced below by a query result
                                    // or null.
                                    var versionFile = new VersionedFileData();

                                    // The same record is looked up again by Path and Id in a
                                    // snapshot of AllFileData. If no record matches, the file is
                                    // skipped without any request.
                                    var fileData = AllFileData.ToList().SingleOrDefault(x => x.Path == subFile.Path && x.Id == subFile.Id);

                                    if (fileData == null)
                                    {
                                        continue;
                                    }

                                    // Picks the oldest version record for this file that has not
                                    // yet been moved, ordered by CreatedDate. The result is null
                                    // when AllVsFileData is empty or nothing matches.
                                    if (backupData.BackupTypeId == Functions.Enums.BackupTypes.WithVersion)
                                        versionFile = AllVsFileData.Count > 0 ? AllVsFileData.Where(x =>
                                            !x.IsMoved && x.FileId == fileData.Id).OrderBy(x => x.CreatedDate)
                                            .FirstOrDefault() : null;
                                    // subData is the folder that directly holds the file, found by
                                    // FolderId. Single throws if that folder is not in the cache.
                                    var subData = AllBackupData.Single(b => b.Id == subFile.FolderId);
                                    param.Clear();
                                    param.Add("folderPath", subData.Path);
                                    param.Add("folderId", subData.Id.ToString());
                                    param.Add("filePath", subFile.Path);
                                    param.Add("filId", subFile.Id.ToString());
                                    // The backup timestamp is taken once here and sent with
                                    // whichever request follows.
                                    param.Add("backupDate", Helper.DateCultureInfoTr(DateTime.Now));

                                    bool isVsFile = false;

                                    // The remote folder for the file's own folder is created
                                    // before the upload targets it.
                                    await FtpConnection.CreateDirectory(subData.BackedupPath);

                                    // Only the two listed backup types do any work; any other
                                    // BackupTypeId leaves this file untouched.
                                    switch (backupData.BackupTypeId)
                                    {
                                        case Functions.Enums.BackupTypes.WithVersion:
                                            if (versionFile != null)
                                            {
                                                isVsFile = true;
                                                // The current remote copy is moved to the version
                                                // record's path before the upload overwrites
                                                // BackedupPath. isVsFile is already true at this
                                                // point, so even when the move returns false the
                                                // period check below is skipped and the file is
                                                // still uploaded.
                                                if (await FtpConnection.MoveFile(fileData.BackedupPath,
                                                        versionFile.RemotePath ?? ""))
                                                {
                                                    param.Add("Id", versionFile.Id.ToString());
                                                    param.Add("FileId", versionFile.FileId.ToString());
                                                    param.Add("RemotePath", versionFile.RemotePath);
                                                    param.Add("isVsFile", true.ToString());
                                                }
                                                else param.Add("isVsFile", false.ToString());
                                            }
                                            else param.Add("isVsFile", false.ToString());
                                            // The period check applies only to a file that has
                                            // been backed up before and is not being versioned in
                                            // this pass.
                                            if (!isVsFile && fileData.IsBackedup)
                                            {
                                                // A false result from CheckPeriod breaks out of the
                                                // switch, so nothing is uploaded, reported or
                                                // counted for this file.
                                                if (!CheckPeriod(backupData.BackupPeriodId,
                                                    fileData.LastBackup)) break;
                                            }
                                            // A null BackedupPath becomes an empty string. Only a
                                            // true return leads to the report and the count.
                                            if (await FtpConnection.Upload(fileData.Path,
                                                fileData.BackedupPath ?? "",
                                                progress))
                                            {
                                                param.Add("isBackedup", true.ToString());
                                                // The report carries the versioning keys added above
                                                // along with isBackedup; the response is ignored.
                                                await Client.ServerReq("FileBackedUp", param.ToFormUrlEncodedContent(),
                                                    _ => { });
                                                // FolderHierarchy is started on the thread pool and
                                                // not awaited. It gets the holding folder's Id and
                                                // the current time, and the loop moves on without
                                                // waiting for it.
                                                Task.Run(() => FolderHierarchy(subData.Id, DateTime.Now));
                                                // The count goes up only after the upload succeeds
                                                // and the report has been awaited.
                                                sayac++;
                                            }

                                            break;
                                        // For Only, no version record is consulted. The empty
                                        // block is the skip taken when the file was backed up
                                        // before and its period has not yet elapsed.
                                        case Functions.Enums.BackupTypes.Only:
                                            param.Add("isVsFile", false.ToString());
                                            if (fileData.IsBackedup &&
                                                !CheckPeriod(backupData.BackupPeriodId, fileData.LastBackup))
                                            { }
                                            else if (await FtpConnection.Upload(fileData.Path,
                                                fileData.BackedupPath ?? "",
                                                progress))
                                            {
                                                param.Add("isBackedup", true.ToString());
                                                await Client.ServerReq("FileBackedUp", param.ToFormUrlEncodedContent(),
                                                    _ => { });
                                                Task.Run(() => FolderHierarchy(subData.Id, DateTime.Now));
                                                sayac++;
                                            }

                                            break;
                                    }
                                }
                            }

                            // Ends this entry once its selected-extension files are done, so none
                            // of the directory walk below runs for it.
                            continue;
                        }

                        // Visits every nested folder at any depth, each of which is matched
                        // against the cache by its full path.
                        foreach (var directory in directoryInfo.GetDirectories("*", SearchOption.AllDirectories))
                        {
                            // The parent must already be cached by path; for a direct child of the
                            // root this is the root entry itself. Single throws if the parent is
                            // missing or cached twice.
                            var parentFolder = AllBackupData.Single(x => x.Path == directory.Parent.FullName);
                            // Null when the folder is not cached, or when it is cached under a
                            // different parent Id.
                            var subData = AllBackupData.SingleOrDefault(x => x.Path == directory.FullName && x.UstId == parentFolder.Id);
                            // A folder whose path is not cached at all is registered. The callback
                            // stores the server's record in subData and in AllBackupData, so
                            // deeper folders visited later can find this one as their parent.
                            if (AllBackupData.ToList().All(x => x.Path != directory.FullName))
                            {
                                param.Clear();
                                param.Add("parentFolder", directory.Parent.FullName);
                                param.Add("Name", directory.Name);
                                param.Add("Path", directory.FullName);
                                // The folder's own write time goes out as LastModifyDate, and
                                // LastBackup is set to now.
                                param.Add("LastModifyDate", directory.LastWriteTime.ToString(CultureInfo.CurrentCulture));
                                // FileAttributes.Directory is sent as its number.
                                param.Add("FileAttribute", ((int)FileAttributes.Directory).ToString());
                                param.Add("LastBackup", Helper.DateCultureInfoTr(DateTime.Now));

                                // The folder record is read from the response's data member, while
                                // the file requests below read from its file member.
                                await Client.ServerReq("SubFolderExists", param.ToFormUrlEncodedContent(),
                                    o =>
                                    {
                                        subData = ((JObject)o.data).ToObject<Backup>();
                                        AllBackupData.Add(subData);
                                        _refreshControl = false;
                                    });
                            }

                            // A null subData at this point means the path is cached but under a
                            // different parent Id, or the registration callback did not run. That
                            // case goes to the parent update in the else branch.
                            if (subData != null)
                            {
                                await FtpConnection.CreateDirectory(subData.BackedupPath);
                                // Only the files directly inside this folder are listed here;
                                // deeper files are handled when the walk reaches their own folder.
                                foreach (var subFile in directory.GetFiles())
                                {
                                    // Exists is checked again because a file can disappear between
                                    // the listing and this point.
                                    if (!subFile.Exists)
                                    {
                                        continue;
                                    }

                                    // The lookup is by full path only, and SingleOrDefault throws
                                    // if two cached records share that path.
                                    var existsFile = AllFileData.SingleOrDefault(x => x.Path == subFile.FullName);

                                    // An unknown file is registered and added to AllFileData, but
                                    // it is not uploaded until a later run.
                                    if (existsFile == null)
                                    {
                                        param.Clear();

                                        param.Add("Path", subFile.FullName);
                                        param.Add("Name", subFile.Name);
                                        param.Add("LastModifyDate", subFile.LastWriteTime.ToString(CultureInfo.CurrentCulture));
                                        param.Add("Size", subFile.Length.ToString());
                                        // This sends the enum name as text, whereas the folder
                                        // request above sends FileAttributes.Directory as a
                                        // number.
                                        param.Add("FileAttribute", FileAttributes.Archive.ToString());
                                        param.Add("folderId", subData.Id.ToString());

                                        await Client.ServerReq("FileExists", param.ToFormUrlEncodedContent(), o =>
                                        {
                                            // The server's file record replaces the local variable
                                            // and is appended to the cache.
                                            existsFile = ((JObject)o.file).ToObject<SubFile>();
                                            AllFileData.Add(existsFile);
                                            _refreshControl = false;
                                        });
                                    }
                                    else if (!(existsFile.Size == subFile.Length && existsFile.RootFolderId != 0) ||
                                             existsFile.IsDeleted)
                                    {
                                        param.Clear();

                                        param.Add("Path", existsFile.Path);
                                        param.Add("Name", existsFile.Name);
                                        param.Add("LastModifyDate", subFile.LastWriteTime.ToString(CultureInfo.CurrentCulture));
                                        param.Add("Size", subFile.Length.ToString());
                                        param.Add("folderId", subData.Id.ToString());

                                        await Client.ServerReq("FileExists", param.ToFormUrlEncodedContent(), o =>
                                        {
                                            existsFile.LastModifyDate = subFile.LastWriteTime;
                                            existsFile.Size = subFile.Length;
                                            existsFile.IsDeleted = false;
                                            existsFile.CompletelyRemoved = false;
                                            existsFile.CompletelyRemovedDate = null;
                                            existsFile.Icon = (int)FileIcon.BackedUp;
                                            // This branch sets FolderId to the holding folder. It
                                            // does not touch RootFolderId, which is part of the
                                            // routing test above.
                                            existsFile.FolderId = subData.Id;

                                            // The deletion markers are cleared on the top-level
                                            // backup entry, not on the nested folder that holds
                                            // the file.
                                            backupData.IsDeleted = false;
                                            backupData.CompletelyRemoved = false;
                                            backupData.CompletelyRemovedDate = null;
                                            backupData.Icon = (int)Functions.Enums.IconIndex.Default;
                                            _refreshControl = false;
                                        });
                                    }
                                    else
                                    {
                                        // Same display handler as above, sized by the cached
                                        // record.
                                        var progress = new Progress<FtpProgress>(p =>
                                        {
                                            if ((int)p.Progress == 100)
                                            {
                                                lblproc1.Text = @"/__________ --> /__________";
                                                lblproc2.Text = @"00 MB - 00 MB/s - --:--:--";
                                                progressFtpBackup.Value = 0;
                                            }
                                            else
                                            {
                                                lblproc1.Text = $@"{p.LocalPath} --> {p.RemotePath}";
                                                lblproc2.Text = $@"{Helper.FormatBytes(existsFile.Size)} - {p.TransferSpeedToString()} - {p.ETA}";
                                                progressFtpBackup.Value = (int)p.Progress;
                                            }
                                        });

                                        var versionFile = new VersionedFileData();

                                        // The record is found again by Path and Id in a snapshot;
                                        // if it is gone, the file is skipped.
                                        var fileData = AllFileData.ToList().SingleOrDefault(x => x.Path == existsFile.Path && x.Id == existsFile.Id);

                                        if (fileData == null)
                                        {
                                            continue;
                                        }

                                        // The version query is keyed by this record's Id, so
                                        // versions are tracked per file, not per folder.
                                        if (backupData.BackupTypeId == Functions.Enums.BackupTypes.WithVersion)
                                            versionFile = AllVsFileData.Count > 0
                                                ? AllVsFileData.Where(x => !x.IsMoved && x.FileId == fileData.Id).OrderBy(x => x.CreatedDate).FirstOrDefault()
                                                : null;

                                        // folderPath and folderId name the nested folder, while
                                        // the backup type and period come from the top-level
                                        // entry.
                                        param.Clear();
                                        param.Add("folderPath", subData.Path);
                                        param.Add("folderId", subData.Id.ToString());
                                        param.Add("filePath", existsFile.Path);
                                        param.Add("filId", existsFile.Id.ToString());

                                        bool isVsFile = false;

                                        param.Add("backupDate", Helper.DateCultureInfoTr(DateTime.Now));

                                        // Same decision as in the selected-extension branch:
                                        // version move, then period check, upload, report and
                                        // count.
                                        switch (backupData.BackupTypeId)
                                        {
                                            case Functions.Enums.BackupTypes.WithVersion:
                                                if (versionFile != null)
                                                {
                                                    isVsFile = true;
                                                    if (await FtpConnection.MoveFile(fileData.BackedupPath, versionFile.RemotePath ?? ""))
                                                    {
                                                        param.Add("Id", versionFile.Id.ToString());
                                                        param.Add("FileId", versionFile.FileId.ToString());
                                                        param.Add("RemotePath", versionFile.RemotePath);
                                                        param.Add("isVsFile", true.ToString());
                                                    }
                                                    else param.Add("isVsFile", false.ToString());
                                                }
                                                else param.Add("isVsFile", false.ToString());
                                                if (!isVsFile && fileData.IsBackedup)
                                                {
                                                    if (!CheckPeriod(backupData.BackupPeriodId, fileData.LastBackup)) break;
                                                }
                                                if (await FtpConnection.Upload(fileData.Path, fileData.BackedupPath ?? "", progress))
                                                {
                                                    param.Add("isBackedup", true.ToString());
                                                    await Client.ServerReq("FileBackedUp", param.ToFormUrlEncodedContent(), _ => { });
                                                    // The hierarchy update here starts from the nested
                                                    // folder's Id.
                                                    Task.Run(() => FolderHierarchy(subData.Id, DateTime.Now));
                                                    sayac++;
                                                }

                                                break;
                                            case Functions.Enums.BackupTypes.Only:
                                                param.Add("isVsFile", false.ToString());
                                                if (fileData.IsBackedup && !CheckPeriod(backupData.BackupPeriodId, fileData.LastBackup))
                                                { }
                                                else if (await FtpConnection.Upload(fileData.Path, fileData.BackedupPath ?? "", progress))
                                                {
                                                    param.Add("isBackedup", true.ToString());
                                                    await Client.ServerReq("FileBackedUp", param.ToFormUrlEncodedContent(), _ => { });
                                                    Task.Run(() => FolderHierarchy(subData.Id, DateTime.Now));
                                                    sayac++;
                                                }

                                                break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Only the folder's parent link is sent to the server. Neither the
                                // cache nor this folder's files are handled in this pass.
                                var newParam = InfoHelper.DirectoryInfoToParam(directory);
                                newParam.Add("parentId", parentFolder.Id.ToString());
                                newParam.Add("parentPath", parentFolder.Path);
                                await Client.ServerReq("SubFolderParentUpdate", newParam.ToFormUrlEncodedContent(), _ => { });
                            }
                        }

                        // The root folder's own files are processed after every nested folder, and
                        // each one is attributed to the root entry.
                        foreach (var fileInfo in directoryInfo.GetFiles())
                        {
                            if (!fileInfo.Exists)
                            {
                                continue;
                            }

                            // Same path-only lookup as for the nested files.
                            var existsFile = AllFileData.SingleOrDefault(x => x.Path == fileInfo.FullName);
                            if (existsFile == null)
                            {
                                param.Clear();
                                param.Add("Path", fileInfo.FullName);
                                param.Add("Name", fileInfo.Name);
                                param.Add("LastModifyDate", fileInfo.LastWriteTime.ToString(CultureInfo.CurrentCulture));
                                param.Add("Size", fileInfo.Length.ToString());
                                param.Add("FileAttribute", FileAttributes.Archive.ToString());
                                // The new file is registered under the root entry's Id.
                                param.Add("folderId", backupData.Id.ToString());

                                // This callback keeps the server's record and adds it to
                                // AllFileData, so later passes find the file.
                                await Client.ServerReq("FileExists", param.ToFormUrlEncodedContent(), o =>
                                {
                                    existsFile = ((JObject)o.file).ToObject<SubFile>();
                                    AllFileData.Add(existsFile);
                                    _refreshControl = false;
                                });
                            }
                            else if (!(existsFile.Size == fileInfo.Length && existsFile.RootFolderId != 0) ||
                                     existsFile.IsDeleted)
                            {
                                param.Clear();

                                param.Add("Path", fileInfo.FullName);
                                param.Add("Name", fileInfo.Name);
                                param.Add("LastModifyDate", fileInfo.LastWriteTime.ToString(CultureInfo.CurrentCulture));
                                param.Add("Size", fileInfo.Length.ToString());
                                param.Add("folderId", backupData.Id.ToString());

                                // As in the nested case, the cached record takes on the disk
                                // values and the root entry's deletion markers are cleared.
                                await Client.ServerReq("FileExists", param.ToFormUrlEncodedContent(), o =>
                                {
                                    existsFile.LastModifyDate = fileInfo.LastWriteTime;
                                    existsFile.Size = fileInfo.Length;
                                    existsFile.IsDeleted = false;
                                    existsFile.CompletelyRemoved = false;
                                    existsFile.CompletelyRemovedDate = null;
                                    existsFile.Icon = (int)FileIcon.BackedUp;
                                    existsFile.FolderId = backupData.Id;

                                    backupData.IsDeleted = false;
                                    backupData.CompletelyRemoved = false;
                                    backupData.CompletelyRemovedDate = null;
                                    backupData.Icon = (int)Functions.Enums.IconIndex.Default;
                                    _refreshControl = false;
                                });
                            }
                            else
                            {
                                // Same display handler, reading existsFile.Size through the
                                // closure.
                                var progress = new Progress<FtpProgress>(p =>
                                {
                                    if ((int)p.Progress == 100)
                                    {
                                        lblproc1.Text = @"/__________ --> /__________";
                                        lblproc2.Text = @"00 MB - 00 MB/s - --:--:--";
                                        progressFtpBackup.Value = 0;
                                    }
                                    else
                                    {
                                        lblproc1.Text = $@"{p.LocalPath} --> {p.RemotePath}";
                                        lblproc2.Text = $@"{Helper.FormatBytes(existsFile.Size)} - {p.TransferSpeedToString()} - {p.ETA}";
                                        progressFtpBackup.Value = (int)p.Progress;
                                    }
                                });

                                var versionFile = new VersionedFileData();

                                // Unlike the two lookups above, this one queries AllFileData
                                // directly rather than a snapshot.
                                var fileData = AllFileData.SingleOrDefault(x => x.Path == existsFile.Path && x.Id == existsFile.Id);

                                if (fileData == null)
                                {
                                    continue;
                                }

                                // Oldest unmoved version record for this file, or null.
                                if (backupData.BackupTypeId == Functions.Enums.BackupTypes.WithVersion)
                                    versionFile = AllVsFileData.Count > 0 ? AllVsFileData.Where(x => !x.IsMoved && x.FileId == fileData.Id).OrderBy(x => x.CreatedDate).FirstOrDefault() : null;
                                param.Clear();
                                // Both folder keys name the root entry, because these files sit
                                // directly in it.
                                param.Add("folderPath", backupData.Path);
                                param.Add("folderId", backupData.Id.ToString());
                                param.Add("filePath", existsFile.Path);
                                param.Add("filId", existsFile.Id.ToString());

                                bool isVsFile = false;

                                param.Add("backupDate", Helper.DateCultureInfoTr(DateTime.Now));

                                // Same per-type handling as for nested files.
                                switch (backupData.BackupTypeId)
                                {
                                    case Functions.Enums.BackupTypes.WithVersion:
                                        if (versionFile != null)
                                        {
                                            isVsFile = true;
                                            if (await FtpConnection.MoveFile(fileData.BackedupPath, versionFile.RemotePath ?? ""))
                                            {
                                                param.Add("Id", versionFile.Id.ToString());
                                                param.Add("FileId", versionFile.FileId.ToString());
                                                param.Add("RemotePath", versionFile.RemotePath);
                                                param.Add("isVsFile", true.ToString());
                                            }
                                            else param.Add("isVsFile", false.ToString());
                                        }
                                        else param.Add("isVsFile", false.ToString());
                                        // A file backed up before and not being versioned is
                                        // uploaded again only when its period has elapsed since
                                        // its LastBackup.
                                        if (!isVsFile && fileData.IsBackedup)
                                        {
                                            if (!CheckPeriod(backupData.BackupPeriodId, fileData.LastBackup)) break;
                                        }
                                        if (await FtpConnection.Upload(fileData.Path, fileData.BackedupPath ?? "", progress))
                                        {
                                            param.Add("isBackedup", true.ToString());
                                            await Client.ServerReq("FileBackedUp", param.ToFormUrlEncodedContent(), _ => { });
                                            // The hierarchy update starts from the root entry's
                                            // Id.
                                            Task.Run(() => FolderHierarchy(backupData.Id, DateTime.Now));
                                            sayac++;
                                        }

                                        break;
                                    case Functions.Enums.BackupTypes.Only:
                                        param.Add("isVsFile", false.ToString());
                                        if (fileData.IsBackedup && !CheckPeriod(backupData.BackupPeriodId, fileData.LastBackup))
                                        { }
                                        else if (await FtpConnection.Upload(fileData.Path, fileData.BackedupPath ?? "", progress))
                                        {
                                            param.Add("isBackedup", true.ToString());
                                            await Client.ServerReq("FileBackedUp", param.ToFormUrlEncodedContent(), _ => { });
                                            Task.Run(() => FolderHierarchy(backupData.Id, DateTime.Now));
                                            sayac++;
                                        }

                                        break;

                                }
                            }
                        }
                    }
                    else
                    {
                        // A single-file entry uses its own Path and BackedupPath, and its own Id
                        // as the version key.
                        FileInfo fileInfo = backupData.FileInfo();

                        if (!backupData.FileExists)
                        {
                            continue;
                        }

                        // BackupExists is sent only when size and write time both differ, the file
                        // was backed up before and the type is WithVersion. A changed file under
                        // Only, or a file where only one of the two values differs, goes to the
                        // upload branch.
                        if (backupData.Size != fileInfo.Length && backupData.LastModifyDate != fileInfo.LastWriteTime &&
                            backupData != null && backupData.IsBackedup && backupData.BackupTypeId == Functions.Enums.BackupTypes.WithVersion)
                        {
                            // The response only clears _refreshControl; the file is neither
                            // uploaded nor counted here.
                            await Client.ServerReq("BackupExists", backupData.ToParamEncode(), _ => _refreshControl = false);
                        }
                        else
                        {
                            // Same display handler, showing the entry's cached Size.
                            var progress = new Progress<FtpProgress>(p =>
                            {
                                if ((int)p.Progress == 100)
                                {
                                    lblproc1.Text = @"/__________ --> /__________";
                                    lblproc2.Text = @"00 MB - 00 MB/s - --:--:--";
                                    progressFtpBackup.Value = 0;
                                }
                                else
                                {
                                    lblproc1.Text = $@"{p.LocalPath} --> {p.RemotePath}";
                                    lblproc2.Text = $@"{Helper.FormatBytes(backupData.Size)} - {p.TransferSpeedToString()} - {p.ETA}";
                                    progressFtpBackup.Value = (int)p.Progress;
                                }
                            });

                            var versionFile = new VersionedFileData();

                            // Versions of a single-file entry are keyed by the entry's own Id in
                            // FileId.
                            if (backupData.BackupTypeId == Functions.Enums.BackupTypes.WithVersion)
                                versionFile = AllVsFileData.Count > 0 ? AllVsFileData.Where(x => !x.IsMoved && x.FileId == backupData.Id).OrderBy(x => x.CreatedDate).FirstOrDefault() : null;
                            param.Clear();
                            // A single file is reported with backupPath and backupId keys, not
                            // with the folder and file keys used for folder members.
                            param.Add("backupPath", backupData.Path);
                            param.Add("backupId", backupData.Id.ToString());
                            param.Add("backupDate", Helper.DateCultureInfoTr(DateTime.Now));

                            bool isVsFile = false;

                            switch (backupData.BackupTypeId)
                            {
                                case Functions.Enums.BackupTypes.WithVersion:
                                    if (versionFile != null)
                                    {
                                        isVsFile = true;
                                        if (await FtpConnection.MoveFile(backupData.BackedupPath, versionFile.RemotePath ?? ""))
                                        {
                                            param.Add("Id", versionFile.Id.ToString());
                                            // Here the version's RootId is sent, where folder
                                            // members send FileId.
                                            param.Add("RootId", versionFile.RootId.ToString());
                                            param.Add("RemotePath", versionFile.RemotePath);
                                            param.Add("isVsFile", true.ToString());
                                        }
                                        else param.Add("isVsFile", false.ToString());
                                    }
                                    else param.Add("isVsFile", false.ToString());

                                    // A previously backed-up entry that is not being versioned
                                    // waits for its period, measured from its own LastBackup.
                                    if (!isVsFile && backupData.IsBackedup)
                                    {
                                        if (!CheckPeriod(backupData.BackupPeriodId, backupData.LastBackup)) break;
                                    }
                                    // Uploads the entry's own path to its remote path, with null
                                    // treated as an empty string.
                                    if (await FtpConnection.Upload(backupData.Path, backupData.BackedupPath ?? "", progress))
                                    {
                                        param.Add("isSuccess", true.ToString());
                                        // Single files are reported to BackedupSuccess, and no
                                        // FolderHierarchy update is started for them.
                                        await Client.ServerReq("BackedupSuccess", param.ToFormUrlEncodedContent(), _ => { });
                                        sayac++;
                                    }

                                    break;
                                case Functions.Enums.BackupTypes.Only:
                                    param.Add("isVsFile", false.ToString());
                                    // Empty block means skip: the entry was backed up before and
                                    // its period has not elapsed.
                                    if (backupData.IsBackedup && !CheckPeriod(backupData.BackupPeriodId, backupData.LastBackup))
                                    { }
                                    else if (await FtpConnection.Upload(backupData.Path, backupData.BackedupPath ?? "", progress))
                                    {
                                        param.Add("isSuccess", true.ToString());
                                        await Client.ServerReq("BackedupSuccess", param.ToFormUrlEncodedContent(), _ => { });
                                        sayac++;
                                    }

                                    break;
                            }
                        }
                    }
                }
                }
                finally
                {
                    // The flag is reset after every item is processed, or when one throws.
                    _isBackupWork = false;
                }

                // The progress display is cleared only after every item is processed. Setting
                // _refreshControl to true lets the view reload the cached lists.
                lblproc1.Text = @"/__________ --> /__________";
                // These reset texts match the ones the progress handlers set when a transfer
                // reaches 100.
                lblproc2.Text = @"00 MB - 00 MB/s - --:--:--";
                // The bar goes back to zero whether or not anything was uploaded.
                progressFtpBackup.Value = 0;
                // This runs only when the loop finished without throwing; an exception skips all
                // the lines from here to the end.
                _refreshControl = true;
                // With no successful upload there is no notification and no log entry.
                if (sayac > 0)
                {
                    // The user notification carries the upload count in its message and passes
                    // 2500 as its last argument.
                    NotifyInfo("SybeFen", "Dosyalar yedeklendi!", $@"{sayac} dosya yedeklendi!", 2500);
                    // The count is also written as a Success log entry through Client.
                    Client.SetLog(Functions.Enums.LogType.Success, $"Yedekleme Başarılı! {sayac} dosya yedeklendi.", true);
                }
            }
        }
    }
}

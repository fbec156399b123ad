/*
 * Reconciles the backup roots and their files on disk with the server, and drives the folder list
 * view's selection and double-click behaviour. The deprecated background worker walks each
 * top-level, non-deleted entry in AllBackupData. For folders it creates file watchers, registers
 * or refreshes each subfolder and file through server requests, and marks vanished entries deleted
 * or drops them from the in-memory lists. For single-file entries it reports version-tracked
 * changes. Progress is shared through _checkFiles, _checkedFiles, _checkedFolder and
 * _isSubControl, and _refreshControl is cleared inside server callbacks and set back to true at
 * the end.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SybeFen.Functions;
using SybeFen.Functions.Enums;
using SybeFen.Functions.SQLite;
using SybeFen.Models;
using SybeFen.Models.Local;

namespace SybeFen;

public partial class CloudService : Form
{
    #region ::newFileandDircontrol kullanılmaz

    /// <summary>
    /// Marked obsolete with error set to true, so any direct reference to this method in code fails
    /// to compile. DisplayStorage runs both before the scan and again after it.
    /// </summary>
    [Obsolete("Function is deprecated", true)]
    private async void bgSubFileWork_DoWork(object sender, DoWorkEventArgs e)
    {
        DisplayStorage();

        // _isSubControl stays true for the whole scan and is reset to false only after the closing
        // summary log.
        _subFileWorkTime = DateTime.Now;
        _isSubControl = true;

        var param = new NameValueCollection();
        var folderCount = 0;
        var fileCount = 0;
        // Only root entries (UstId of 0) are taken, and null slots are skipped. Subfolders are
        // reached by walking the disk below each root, not by walking the stored tree.
        var datas = AllBackupData.Where(x => x != null && x.UstId == 0).ToList();

        // Both watcher collections are emptied here, before the loop recreates watchers root by
        // root.
        Watchers.Clear();
        LocalWatchers.Clear();

        foreach (var item in datas.Where(item => !item.IsDeleted))
        {
            // The progress counters and folder name are reset for each root, so they describe only
            // the root being scanned.
            _checkFiles = 0;
            _checkedFiles = 0;

            _checkedFolder = item.Name;

            if (item.CheckDirectory)
            {
                folderCount++;

                if (item.DirectoryExists)
                {
                    // A selected-extension root gets one watcher per extension, for example ".txt"
                    // becomes the pattern "*.txt". ControlBackupWithExtension then handles that
                    // root entirely, and continue skips the rest of the loop body.
                    if (item.BackupWithExtension == BackupWithExtension.SelectedExtension)
                    {
                        foreach (var extension in item.GetExtensions())
                            CreateWatcherForFolder(item.Path, "*" + extension);

                        await ControlBackupWithExtension(item);
                        continue;
                    }

                    CreateWatcherForFolder(item.Path, "*.*");

                    // The ToList snapshot lets the loop below remove entries from AllFileData
                    // while iterating. Missing files that were backed up are soft-deleted with
                    // icon 5, and their versions are flagged deleted. Files never backed up are
                    // removed from the list.
                    var staticFiles = AllFileData.Where(x => x.FolderId == item.Id).ToList();

                    foreach (SubFile file in staticFiles.Where(file => !file.FileExists).Where(file => !file.IsDeleted))
                    {
                        await ProcessFileNotExistsAsync(file);

                        if (file.IsBackedup)
                        {
                            file.IsDeleted = true;
                            file.DeletionDate = DateTime.Now;
                            file.Icon = 5;
                            foreach (var versionedFile in AllVsFileData.Where(x => x.FileId == file.Id)) versionedFile.IsDeleted = true;
                        }
                        else
                        {
                            AllFileData.Remove(file);
                        }
                    }

                    // Subdirectories are listed recursively. _checkFiles holds the total file
                    // count at every depth under the root, while _checkedFiles counts files as
                    // they are handled.
                    var directories = item.DirectoryInfo().GetDirectories("*", SearchOption.AllDirectories);
                    _checkFiles = Directory.GetFiles(item.Path, "*", SearchOption.AllDirectories).Length;
                    foreach (var directoryInfo in directories)
                    {
                        Thread.Sleep(450);
                        folderCount++;
                        // Single throws unless exactly one entry has the parent's full path, so
                        // every parent directory must already be present in AllBackupData.
                        // SingleOrDefault on the next line yields null when the folder is unknown,
                        // and throws on duplicates.
                        var parentFolder = AllBackupData.Single(x => x.Path == directoryInfo.Parent.FullName);
                        var findSubFolder = AllBackupData.SingleOrDefault(x => x.Path == directoryInfo.FullName && x.UstId == parentFolder.Id);
                        // This branch is taken when no entry has this folder's path and at least
                        // one entry differs from it in both path and parent. The server's "data"
                        // object becomes findSubFolder and is appended to AllBackupData.
                        if (AllBackupData.Any(x => x.Path != directoryInfo.FullName && x.UstId != parentFolder.Id) && AllBackupData.All(x => x.Path != directoryInfo.FullName))
                        {
                            param.Clear();
                            param.Add("parentFolder", directoryInfo.Parent.FullName);
                            param.Add("Name", directoryInfo.Name);
                            param.Add("Path", directoryInfo.FullName);
                            param.Add("LastModifyDate", directoryInfo.LastWriteTime.ToString(CultureInfo.CurrentCulture));
                            param.Add("FileAttribute", ((int)FileAttributes.Directory).ToString());

                            await Client.ServerReq("SubFolderExists", param.ToFormUrlEncodedContent(), o =>
                            {
                                _refreshControl = false;

                                findSubFolder = ((JObject)((dynamic)o).data).ToObject<Backup>();
                                AllBackupData.Add(findSubFolder);
                            });
                        }

                        // A known folder has its direct files checked. Otherwise the server is
                        // asked to reattach the folder under parentFolder through
                        // SubFolderParentUpdate.
                        if (findSubFolder != null)
                        {
                            var subFiles = findSubFolder.DirectoryInfo().GetFiles();
                            foreach (var subFileInfo in subFiles)
                            {
                                fileCount++;
                                _checkedFiles++;
                                _checkedFiles++;
                                param.Clear();

                                if (!subFileInfo.Exists)
                                    continue;
                                // Lookup is by exact path, using string.Equals, which is ordinal
                                // and case-sensitive. Paths differing only in letter case are
                                // treated as different files.
                                var staticFile = AllFileData.ToList()
                                    .SingleOrDefault(x => x.Path.Equals(subFileInfo.FullName));

                                // An unknown file is registered with the server, and the returned
                                // "file" object is added to AllFileData.
                                if (staticFile == null)
                                {
                                    param.Add("Name", subFileInfo.Name);
                                    param.Add("Path", subFileInfo.FullName);
                                    param.Add("FileAttribute", ((int)FileAttributes.Archive).ToString());
                                    param.Add("LastModifyDate", subFileInfo.LastWriteTime.ToString(CultureInfo.CurrentCulture));
                                    param.Add("Size", subFileInfo.Length.ToString());
                                    param.Add("folderId", findSubFolder.Id.ToString());

                                    await Client.ServerReq("FileExists", param.ToFormUrlEncodedContent(), o =>
                                    {
                                        staticFile = ((JObject)((dynamic)o).file).ToObject<SubFile>();
                                        AllFileData.Add(staticFile);
                                        _refreshControl = false;
                                    });
                                }

                                // A file is skipped when its size is unchanged, it has a root
                                // folder and it is not deleted. For example, a record of 1024
                                // bytes against 1024 on disk is skipped, while 2048 on disk is
                                // resent. A change in modification time alone does not trigger a
                                // resend.
                                if (staticFile.Size == subFileInfo.Length && staticFile.RootFolderId != 0 && !staticFile.IsDeleted)
                                    continue;

                                param.Add("Name", subFileInfo.Name);
                                param.Add("Path", subFileInfo.FullName);
                                param.Add("FileAttribute", ((int)FileAttributes.Archive).ToString());
                                param.Add("LastModifyDate", subFileInfo.LastWriteTime.ToString(CultureInfo.CurrentCulture));
                                param.Add("Size", subFileInfo.Length.ToString());
                                param.Add("folderId", findSubFolder.Id.ToString());

                                // On reply, the local record is synced to the disk values, its
                                // deletion state is cleared, and it gets icon 3. The containing
                                // folder is also revived with the default icon.
                                await Client.ServerReq("FileExists", param.ToFormUrlEncodedContent(), _ =>
                                {
                                    staticFile.LastModifyDate = subFileInfo.LastWriteTime;
                                    staticFile.Size = subFileInfo.Length;
                                    staticFile.IsDeleted = false;
                                    staticFile.CompletelyRemoved = false;
                                    staticFile.CompletelyRemovedDate = null;
                                    staticFile.Icon = 3;
                                    staticFile.FolderId = findSubFolder.Id;

                                    findSubFolder.IsDeleted = false;
                                    findSubFolder.CompletelyRemoved = false;
                                    findSubFolder.CompletelyRemovedDate = null;
                                    findSubFolder.Icon = (int)IconIndex.Default;
                                    _refreshControl = false;
                                });
                            }
                            // This pass covers every missing, non-deleted file in AllFileData,
                            // whatever folder it belongs to. It repeats for each subdirectory that
                            // is found.
                            var subStaticFiles = AllFileData.Where(file => !file.FileExists).Where(file => !file.IsDeleted).ToList();

                            foreach (SubFile file in subStaticFiles.Where(file => !file.FileExists).Where(file => !file.IsDeleted))
                            {
                                await ProcessFileNotExistsAsync(file);

                                if (file.IsBackedup)
                                {
                                    file.IsDeleted = true;
                                    file.DeletionDate = DateTime.Now;
                                    file.Icon = 5;
                                    foreach (var versionedFile in AllVsFileData.Where(x => x.FileId == file.Id)) versionedFile.IsDeleted = true;
                                }
                                else
                                {
                                    AllFileData.Remove(file);
                                }
                            }
                        }
                        else
                        {
                            var newParam = InfoHelper.DirectoryInfoToParam(directoryInfo);
                            newParam.Add("parentId", parentFolder.Id.ToString());
                            newParam.Add("parentPath", parentFolder.Path);

                            await Client.ServerReq("SubFolderParentUpdate", newParam.ToFormUrlEncodedContent(), _ => { });
                        }

                        // After each subdirectory, every directory entry missing from disk is
                        // processed. Backed-up folders are soft-deleted with icon 2, and others
                        // are removed. The ToList snapshot makes the removal safe to do during
                        // iteration.
                        foreach (var subFolder in AllBackupData.Where(x => x != null && x.FileAttribute == FileAttributes.Directory && !x.DirectoryExists && !x.IsDeleted)
                                     .ToList())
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

                    // The root's own top-level files go through the same register, skip and
                    // refresh steps as the subfolder files. Here folderId is the root's Id, and
                    // FirstOrDefault tolerates duplicate paths.
                    var files = item.DirectoryInfo().GetFiles();
                    foreach (var fInfo in files)
                    {
                        fileCount++;
                        _checkedFiles++;

                        param.Clear();

                        if (!fInfo.Exists) continue;
                        var mainStaticFile = AllFileData.FirstOrDefault(x => x.Path.Equals(fInfo.FullName));
                        if (mainStaticFile == null)
                        {
                            param.Add("Name", fInfo.Name);
                            param.Add("Path", fInfo.FullName);
                            param.Add("FileAttribute", ((int)FileAttributes.Archive).ToString());
                            param.Add("LastModifyDate", fInfo.LastWriteTime.ToString(CultureInfo.CurrentCulture));
                            param.Add("Size", fInfo.Length.ToString());
                            param.Add("folderId", item.Id.ToString());

                            await Client.ServerReq("FileExists", param.ToFormUrlEncodedContent(), o =>
                            {
                                mainStaticFile = ((JObject)((dynamic)o).file).ToObject<SubFile>();
                                AllFileData.Add(mainStaticFile);
                                _refreshControl = false;
                            });
                        }


                        // The same skip rule applies: matching size, a nonzero RootFolderId and
                        // not deleted.
                        if (mainStaticFile.Size == fInfo.Length && mainStaticFile.RootFolderId != 0 && !mainStaticFile.IsDeleted)
                            continue;

                        param.Add("Name", fInfo.Name);
                        param.Add("Path", fInfo.FullName);
                        param.Add("FileAttribute", ((int)FileAttributes.Archive).ToString());
                        param.Add("LastModifyDate", fInfo.LastWriteTime.ToString(CultureInfo.CurrentCulture));
                        param.Add("Size", fInfo.Length.ToString());
                        param.Add("folderId", item.Id.ToString());

                        // The callback revives the root entry itself along with the file, clearing
                        // its deletion state and restoring the default icon.
                        await Client.ServerReq("FileExists", param.ToFormUrlEncodedContent(), _ =>
                        {
                            mainStaticFile.LastModifyDate = fInfo.LastWriteTime;
                            mainStaticFile.Size = fInfo.Length;
                            mainStaticFile.IsDeleted = false;
                            mainStaticFile.CompletelyRemoved = false;
                            mainStaticFile.CompletelyRemovedDate = null;
                            mainStaticFile.Icon = 3;
                            mainStaticFile.FolderId = item.Id;
                            item.IsDeleted = false;
                            item.CompletelyRemoved = false;
                            item.CompletelyRemovedDate = null;
                            item.Icon = (int)IconIndex.Default;
                            _refreshControl = false;
                        });
                    }
                }
                else
                {
                    // The root folder no longer exists. The two cleanup methods are started on the
                    // thread pool without being awaited, so they can run alongside
                    // ProcessBackupNotExistsAsync.
                    Task.Run(FolderOldDelete);
                    Task.Run(FileOldDelete);
                    await ProcessBackupNotExistsAsync(item);
                }
            }
            else
            {
                // Non-directory roots count as files. Only those still on disk are compared, and
                // missing ones go to ProcessBackupNotExistsAsync.
                fileCount++;
                if (item.FileExists)
                {
                    var info = item.FileInfo();

                    // A change is reported only when both size and modification time differ, and
                    // the entry is backed up with versioning. For example, 100 bytes growing to
                    // 120 with a new write time is sent, while a size change with the same time is
                    // not.
                    if (item.Size != info.Length && !(item.LastModifyDate == info.LastWriteTime) && item.IsBackedup &&
                        item.BackupTypeId == BackupTypes.WithVersion)
                    {
                        param.Clear();
                        param.Add("Name", item.Name);
                        param.Add("Path", item.Path);
                        param.Add("Id", item.Id.ToString());
                        param.Add("Size", info.Length.ToString());
                        param.Add("LastModifyDate", info.LastWriteTime.ToString(CultureInfo.CurrentCulture));

                        await Client.ServerReq("BackupExists", param.ToFormUrlEncodedContent(),
                            _ => { });
                        // _refreshControl is cleared after the request returns, not inside its
                        // callback.
                        _refreshControl = false;
                    }
                }
                else
                {
                    await ProcessBackupNotExistsAsync(item);
                }
            }
        }

        // folderCount counts roots plus every subdirectory visited. fileCount counts root files,
        // subfolder files and single-file roots.
        Client.SetLog(LogType.Info, $"{folderCount} klasör ve {fileCount} dosya kontrolü yapıldı!", true);
        _isSubControl = false;
        // After a one-second pause, the refresh flag is raised and the shared progress state is
        // cleared, so observers see an idle scan.
        Thread.Sleep(1000);
        _refreshControl = true;
        _checkFiles = 0;
        _checkedFiles = 0;
        _checkedFolder = "";
        DisplayStorage();
    }

    #endregion

    #region ::ListView

    /// <summary>
    /// Fills the detail labels from the local SQLite store for the first selected item, whose Tag
    /// must be a BaseData. The trash date labels are hidden on every selection change.
    /// </summary>
    private void listViewFolders_SelectedIndexChanged(object sender, EventArgs e)
    {
        lbl_TrashLastDateTitle.Visible = false;
        lbl_TrashLastDate.Visible = false;

        if (listViewFolders.SelectedItems.Count != 0)
        {
            var cloudDataFile = (BaseData)listViewFolders.SelectedItems[0].Tag;

            // Directories, and any item at all while _backFolderPaths is empty, are read from the
            // Backup table. Single quotes in the path are doubled for the SQL literal, so a'b
            // becomes 'a''b'.
            if (cloudDataFile.CheckDirectory || !_backFolderPaths.Any())
            {
                var dir = _localSql.FetchSingle<Backup>($"SELECT * FROM { nameof(Backup) } WHERE Path='{cloudDataFile.Path?.Replace("'", "''")}' and Id={cloudDataFile.Id}");
                // The size shown is the stored folder size when CheckArchive is set. Otherwise it
                // is the SUM of Size over SubFile rows with this FolderId.
                var sumSize = _localSql.GetSumOfSize($"SELECT SUM(Size) FROM { nameof(SubFile) } WHERE FolderId={dir.Id}");
                lbl_LastBackup.Text = !dir.IsBackedup ? "Yedeklenmedi" : dir.LastBackup.ToString(CultureInfo.InvariantCulture);
                lbl_DirName.Text = dir.Name;
                lbl_DirPath.Text = dir.Path;
                lbl_DirSize.Text = (dir.CheckArchive ? dir.Size : sumSize).FormatBytes();
            }
            else if (!cloudDataFile.CheckDirectory)
            {
                // Files are looked up in the SubFile table by Id and path, with LIMIT 1 keeping a
                // single row.
                var file = _localSql.FetchSingle<SubFile>($"SELECT * FROM { nameof(SubFile) } WHERE Id={cloudDataFile.Id} and Path='{cloudDataFile.Path?.Replace("'", "''")}' LIMIT 1");
                lbl_LastBackup.Text = !file.IsBackedup ? "Yedeklenmedi" : file.LastBackup.ToString(CultureInfo.InvariantCulture);
                lbl_DirName.Text = file.Name;
                lbl_DirPath.Text = file.Path;
                lbl_DirSize.Text = file.Size.FormatBytes();
            }
        }
        else
        {
            // With nothing selected, every detail label shows the same placeholder.
            lbl_DirSize.Text = @"***********";
            lbl_DirName.Text = @"***********";
            lbl_DirPath.Text = @"***********";
            lbl_LastBackup.Text = @"***********";
        }
    }

    /// <summary>
    /// Double-clicking only opens directories, calling ListFoldersAndFiles with null and true.
    /// Files and empty selections do nothing.
    /// </summary>
    private void listViewFolders_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        if (listViewFolders.SelectedItems.Count == 0) return;
        if (((BaseData)listViewFolders.SelectedItems[0].Tag).CheckDirectory)
            ListFoldersAndFiles(null, true);
    }

    #endregion

    /// <summary>
    /// Obsolete as an error, and its body is empty.
    /// </summary>
    [Obsolete("Function is deprecated", true)]
    private async void bgwFilesControl_DoWork(object sender, DoWorkEventArgs e) { }

    /// <summary>
    /// Obsolete as an error. The worker argument must be a List&lt;string&gt;, or the cast throws.
    /// Each existing directory has its top-level files sent to FileExists with folderId set to the
    /// path string. A path that does not exist is reported through BackupNotExists.
    /// </summary>
    [Obsolete("Function is deprecated", true)]
    private async void bgwFileFolderControl_DoWork(object sender, DoWorkEventArgs e)
    {
        var param = new NameValueCollection();

        var paths = (List<string>)e.Argument;

        foreach (var path in paths)
            if (Directory.Exists(path))
            {
                var files = Directory.GetFiles(path);
                foreach (var file in files)
                {
                    var fileInfo = new FileInfo(file);

                    param.Clear();
                    param.Add("folderId", path);
                    param.Add("Name", fileInfo.Name);
                    param.Add("Path", fileInfo.FullName);
                    param.Add("Size", fileInfo.Length.ToString());
                    param.Add("LastModifyDate", fileInfo.LastWriteTime.ToString(CultureInfo.CurrentCulture));

                    await Client.ServerReq("FileExists", param.ToFormUrlEncodedContent(), _ => { });
                }
            }
            else
            {
                param.Clear();
                param.Add("path", path);

                await Client.ServerReq("BackupNotExists", param.ToFormUrlEncodedContent(), _ => { });
            }
    }
}

/*
 * Handles the trash tab and the main toolbar of the backup form, plus file-watcher handlers that
 * are marked obsolete. Trashed folders and files can be marked completely removed, with a removal
 * date ten days ahead. They can also be restored, which clears their deleted flags in the local
 * SQLite store and downloads their backed-up copies over FTP to the original paths, or to the
 * default download path. Selection in listViewFolderTrash drives every trash action, and each
 * ListViewItem.Tag carries the Backup or SubFile record. Shared state ties the handlers together:
 * _isSubControl blocks the add buttons while a removal runs, and a non-empty _backTrashPaths
 * switches items into archive handling.
 */
using FluentFTP;
using FluentFTP.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows.Forms;
using SybeFen.Functions;
using SybeFen.Functions.Enums;
using SybeFen.Functions.SQLite;
using SybeFen.Functions.SQLite.Enums;
using SybeFen.Models;
using SybeFen.Models.Dtos;

namespace SybeFen
{
    public partial class CloudService : Form
    {
        /// <summary>
        /// Marked obsolete with error set to true, so any code that references it fails to compile.
        /// It takes fileWatcherLock so that watcher events are handled one at a time. An existing
        /// folder or file only has its in-memory record reset, while an unknown path is reported to
        /// the server.
        /// </summary>
        [Obsolete("Function is deprecated", true)]
        private void FileWatcherOnChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                lock (fileWatcherLock)
                {
                    var mainPath = ((FileSystemWatcher)sender).Path;
                    // Single throws unless the watched path occurs exactly once in AllBackupData,
                    // and the outer empty catch then drops the whole event with no log.
                    var rootBackup = AllBackupData.Single(i => i.Path == mainPath);

                    if (Directory.Exists(e.FullPath))
                    {
                        try
                        {
                            Backup subFolder = AllBackupData.SingleOrDefault(i => i.Path == e.FullPath);
                            if (subFolder == null)
                            {
                                // Bu klasör yok ise birileri ondan önce ona dosya koymuş demektir.
                                DirectoryInfo directoryInfo = new DirectoryInfo(e.FullPath);
                                // Single throws if the parent directory is not tracked, and that
                                // exception is logged by the inner catch for this folder.
                                Backup parentFolder = AllBackupData.Single(parent => parent.Path.Equals(directoryInfo.Parent.FullName));

                                NameValueCollection group = InfoHelper.DirectoryInfoToParam(directoryInfo);
                                group.Add("parentFolder", parentFolder.Path);

                                group.Add("LastBackup", Helper.DateCultureInfoTr(DateTime.Now));
                                
                                // The .Result blocks while fileWatcherLock is held, so later
                                // watcher events wait until the server replies, and the reply
                                // callback does nothing.
                                _ = Client.ServerReq("SubFolderExists", ParamHelper.ToFormUrlEncodedContent(group), res => { }).Result;
                            }
                            else
                            {
                                // A known folder that reappears is taken out of the trash on its
                                // in-memory record only, and no request is sent for it here.
                                subFolder.IsDeleted = false;
                                subFolder.CompletelyRemoved = false;
                                subFolder.CompletelyRemovedDate = null;
                                subFolder.Icon = (int)IconIndex.Default;
                            }
                        }
                        catch (Exception exception)
                        {
                            Helper.WriteCatchLog(exception, "FileWatcherOnChanged");
                        }
                    }
                    else if (File.Exists(e.FullPath))
                    {
                        try
                        {
                            // A fresh collection keeps parameters from one event out of the next.
                            NameValueCollection param = new NameValueCollection();
                            //Dosya Daha Önceden Oluşturuldu.
                            SubFile subFile = AllFileData.SingleOrDefault(i => i.Path == e.FullPath);
                            if (subFile == null)
                            {
                                //Dosya Bilgisi
                                FileInfo fileInfo = new FileInfo(e.FullPath);
                                Backup parentFolder = AllBackupData.Single(i => i.Path.Equals(fileInfo.DirectoryName));
                                param.Clear();
                                param = InfoHelper.FileInfoToParam(fileInfo);
                                // The server links the new file to its folder through the parent
                                // Backup's Id, found by the file's directory name.
                                param.Add("folderId", parentFolder.Id.ToString());

                                param.Add("LastBackup", Helper.DateCultureInfoTr(DateTime.Now));
                                var requestSuccess = Client.ServerReq("FileExists", ParamHelper.ToFormUrlEncodedContent(param), res => { }).Result;
                            }
                            else
                            {
                                param.Clear();
                                

                                FileInfo fileInfo = new FileInfo(e.FullPath);
                                // Size and last write time are re-read from disk, so the record
                                // sent below reflects the file as it is after the change.
                                subFile.LastModifyDate = fileInfo.LastWriteTime;
                                subFile.Size = fileInfo.Length;
                                subFile.IsDeleted = false;
                                subFile.CompletelyRemoved = false;
                                subFile.CompletelyRemovedDate = null;
                                subFile.Icon = (int)FileIcon.BackedUp;
                                Backup parentFolder = AllBackupData.Single(i => i.Path.Equals(fileInfo.DirectoryName));
                                
                                // This branch sends the updated SubFile itself through
                                // ToParamEncode, not a collection built from FileInfo.
                                var requestSuccess = Client.ServerReq("FileExists", subFile.ToParamEncode(), res => { }).Result;
                            }
                        }
                        catch (Exception exception) { Client.SetLog(LogType.Error, $"Dosya Islemede Hata: {exception.Message}"); return; }
                    }
                    else
                    {
                        // Reached when the path no longer exists by the time the handler runs, for
                        // example when the item was deleted right after the event.
                        Client.SetLog(LogType.Error, "Dosya Izlemede Klasor veya Dosya Algilanmadi!!!");
                    }

                    Debug.WriteLine("Dosya/Klasör olusturuldu/değiştirildi: " + e.FullPath);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Not locked, unlike the change handler. A renamed directory starts both cleanup tasks
        /// without awaiting them, a renamed file starts only FileOldDelete, and renaming the
        /// watched root itself starts nothing.
        /// </summary>
        [Obsolete("Function is deprecated", true)]
        private void FileWatcherOnRenamed(object sender, RenamedEventArgs e)
        {
            var mainPath = ((FileSystemWatcher)sender).Path;
            var watchedBackup = AllBackupData.Single(backup => backup.Path == mainPath);
            if (Directory.Exists(e.FullPath))
            {
                if (watchedBackup.Path != e.FullPath)
                {
                    Task.Run(FolderOldDelete);
                    Task.Run(FileOldDelete);
                }
            }
            else if (File.Exists(e.FullPath)) Task.Run(FileOldDelete);
            Debug.WriteLine("Dosya/Klasör yeniden adlandırıldı: " + e.OldFullPath + " -> " + e.FullPath);
        }

        /// <summary>
        /// Logs through Client.SetLog and to the debug output.
        /// </summary>
        [Obsolete("Function is deprecated", true)]
        private static void FileWatcherOnError(object sender, ErrorEventArgs e)
        {
            Client.SetLog(LogType.Error, "Dosya İzleme İşleminde Hata: " + e.GetException().Message);
            Debug.WriteLine("Dosya/Klasör Hata!: " + e.GetException().Message);
        }

        /// <summary>
        /// Sets _isSubControl and _checkedFolder for the whole run, so the add buttons refuse to
        /// open. Items are collected one by one and saved in two batches at the end. A failing item
        /// is logged and skipped, so the others are still processed.
        /// </summary>
        private async void trashBtnRemoveCompletely_Click(object sender, EventArgs e)
        {
            _isSubControl = true;
            _checkedFolder = "İşleniyor...";
            var folders = new List<Backup>();
            var files = new List<SubFile>();
            foreach (ListViewItem backupItem in listViewFolderTrash.SelectedItems)
            {
                try
                {
                    switch (backupItem.Tag)
                    {
                        case Backup folder:
                            // For a folder, its deleted descendants are gathered first. The folder
                            // itself is handled below, because the folder query in
                            // CompletelyRemove starts at its children.
                            CompletelyRemove(folder, folders, files);
                            // The IsDeleted=1 filter marks an item only if the local store still
                            // has it trashed. An item restored in the meantime comes back null and
                            // is skipped.
                            Backup sBackup = await _localSql.FetchSingleAsync<Backup>($"SELECT * FROM {nameof(Backup)} WHERE Id={folder.Id} AND IsDeleted=1 LIMIT 1");
                            if (sBackup != null)
                            {
                                sBackup.CompletelyRemoved = true;
                                // The stored date is ten days ahead of the click, not the click
                                // time. For example, a click on day 1 stores day 11.
                                sBackup.CompletelyRemovedDate = DateTime.Now.AddDays(10);
                                folders.Add(sBackup);
                            }
                            break;
                        case SubFile file:
                            SubFile sFile = await _localSql.FetchSingleAsync<SubFile>($"SELECT * FROM {nameof(SubFile)} WHERE Id={file.Id} AND IsDeleted=1 LIMIT 1");
                            if (sFile != null)
                            {
                                sFile.CompletelyRemoved = true;
                                sFile.CompletelyRemovedDate = DateTime.Now.AddDays(10);
                                files.Add(sFile);
                            }
                            break;
                    }
                }
                catch (Exception exception)
                {
                    Helper.WriteCatchLog(exception, "trashBtnRemoveCompletely_Click");
                }
            }

            try
            {
                // Files are updated before folders, and each batch is sent only when it has
                // entries.
                if (files.Count > 0)
                    await FetchUpdateFileData(files);

                if (folders.Count > 0)
                    await FetchUpdateBackupData(folders);
            }
            catch (Exception exception)
            {
                Helper.WriteCatchLog(exception, "trashBtnRemoveCompletely_Click");
            }
            
            // Reached even when the updates throw, because the catch above does not rethrow, so
            // the add buttons are unblocked either way.
            _isSubControl = false;
            _checkedFolder = "";
        }

        /// <summary>
        /// Adds every trashed descendant of folder to the given lists, flagged CompletelyRemoved
        /// with the same ten-day date. Both queries walk the UstId parent links recursively. The
        /// file query includes files in folder itself, while the folder query covers only its
        /// subfolders.
        /// </summary>
        private void CompletelyRemove(Backup folder, List<Backup> backups, List<SubFile> subFiles)
        {

            // The WHERE on d columns drops the null rows the LEFT JOIN makes for folders without
            // files, so only backed-up, deleted files come back.
            var deletedFilesQuery = $@"WITH RecursiveFolders AS (
    SELECT * FROM {nameof(Backup)} WHERE Id = {folder.Id}

    UNION ALL

    SELECT f.* FROM {nameof(Backup)} f
    INNER JOIN RecursiveFolders rf ON f.UstId = rf.Id
)
SELECT 
    d.*
FROM RecursiveFolders f 
LEFT JOIN {nameof(SubFile)} d ON d.FolderId = f.Id 
WHERE d.IsBackedup = 1 AND d.IsDeleted=1
ORDER BY f.Id DESC;";

            // The anchor takes the direct children of folder. The b.UstId != b.Id condition keeps
            // a row that is its own parent from being joined again on every step of the recursion.
            var deletedFoldersQuery = $@"WITH RECURSIVE FolderTree AS (
SELECT
    b.*
FROM
    {nameof(Backup)} b
WHERE
    b.UstId = {folder.Id} 

UNION ALL

SELECT
    b.*
FROM
    {nameof(Backup)} b
INNER JOIN
    FolderTree pp ON b.UstId = pp.Id
WHERE 
    b.UstId != b.Id
)
SELECT * FROM FolderTree WHERE IsDeleted=1 ORDER BY Id DESC";

            // Both queries run synchronously on the calling thread before the click handler
            // reaches its first await.
            var deletedFolders = _localSql.ExecuteQueryAndFetchData<Backup>(deletedFoldersQuery);

            var deletedFiles = _localSql.ExecuteQueryAndFetchData<SubFile>(deletedFilesQuery);
            foreach (SubFile file in deletedFiles)
            {
                file.CompletelyRemoved = true;
                file.CompletelyRemovedDate = DateTime.Now.AddDays(10);
                subFiles.Add(file);
            }

            foreach (Backup backup in deletedFolders)
            {
                backup.CompletelyRemoved = true;
                backup.CompletelyRemovedDate = DateTime.Now.AddDays(10);
                backups.Add(backup);
            }
        }
        
        /// <summary>
        /// Asks for confirmation, then for each selected item calls RestoreBackup and downloads
        /// what it returns. FtpLocalExists.Skip leaves files that already exist locally in place. A
        /// failing item is reported and the loop goes on to the next one.
        /// </summary>
        private async void trashBtnRestore_Click(object sender, EventArgs e)
        {
            try
            {
                if (listViewFolderTrash.SelectedItems.Count > 0)
                {
                    if (MessageBox.Show("Orjinal dosyanın varsa geçilecek yoksa onun yerine kaydedilecek! Devam Edilsin mi?", "Uyarı", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                    {
                        NameValueCollection param = new NameValueCollection();
                        List<DownloadData> lst = new List<DownloadData>();
                        foreach (ListViewItem item in listViewFolderTrash.SelectedItems)
                        {
                            try
                            {
                                // Archive handling applies only when _backTrashPaths has entries
                                // and the item's CheckArchive is set. In that case RestoreBackup
                                // returns an empty list and nothing is downloaded.
                                bool isArchive = _backTrashPaths.Any() && ((BaseData)item.Tag).CheckArchive;
                                // A Tag that is not a BaseData throws InvalidCastException here,
                                // which the per-item catch reports.
                                BaseData data = (BaseData)item.Tag;

                                var restoreData = await RestoreBackup(data.Id, isArchive);
                                
                                await FtpDownload(restoreData, FtpLocalExists.Skip);
                            }
                            catch (Exception exception)
                            {
                                // The loop walks to the innermost exception, so only the deepest
                                // message is reported. For example, a wrapper holding a socket
                                // error reports the socket error's text.
                                string message = string.Empty;
                                while (exception != null)
                                {
                                    message = exception.Message;
                                    exception = exception.InnerException;
                                }
                                ServerClient.ErrorTemp("[trashBtnRestore_Click] ! ==> " + message);
                            }
                        }

                    }
                }
            }
            catch (Exception exception)
            {
                Helper.WriteCatchLog(exception, "trashBtnRestore_Click");
            }
        }

        /// <summary>
        /// When isArchive is true nothing is restored and an empty list comes back, so the
        /// caller downloads nothing.
        /// </summary>
        private async Task<List<DownloadData>> RestoreBackup(int id, bool isArchive)
        {
            // Stays empty when isArchive is true, which is what the summary above describes.
            var restoreData = new List<DownloadData>();
            if (!isArchive)
            {
                Backup backup = _localSql.FetchSingle<Backup>($"SELECT * FROM {nameof(Backup)} WHERE Id={id} LIMIT 1");
                // The deleted flags and removal date are cleared before the CheckArchive branch,
                // so both paths save an untrashed record.
                backup.IsDeleted = false;
                
                backup.CompletelyRemoved = false;
                backup.CompletelyRemovedDate = null;
                backup.Icon = Convert.ToInt32(FileIcon.None);
                // Dosya ise indirilenlere aktarılacak.
                if (backup.CheckArchive)
                {
                    // The remote path is the record's Id with its BackedupPath appended. For
                    // example, Id 7 with "/docs/a.txt" gives "/7/docs/a.txt", which is saved to
                    // the original backup.Path.
                    backup.Icon = Convert.ToInt32(FileIcon.BackedUp);
                    await FetchUpdateBackupData(new List<Backup>(1) { backup });
                    restoreData.Add(new DownloadData
                    {
                        FolderPath = Path.GetDirectoryName(backup.Path),
                        SavePath = backup.Path,
                        RemotePath = $"/{backup.Id}" + backup.BackedupPath,
                        Size = backup.Size
                    });
                    return restoreData;
                }
                // A folder is saved with icon None. Its backed-up files are then found recursively
                // through the UstId links, starting from the folder itself.
                await FetchUpdateBackupData(new List<Backup>(1) { backup });
                // Klasör ise geri yüklenilecek.
                var query = $@"WITH RecursiveFolders AS (
    -- Ana klasörü bul
    SELECT * FROM {nameof(Backup)} WHERE Id = {backup.Id}

    UNION ALL

    -- Alt klasörleri bul
    SELECT f.* FROM {nameof(Backup)} f
    INNER JOIN RecursiveFolders rf ON f.UstId = rf.Id
)
SELECT 
    --'{_defaultDownloadPath}' || f.BackedupPath AS FolderPath,
    --'{_defaultDownloadPath}' || f.BackedupPath || '/' || d.Name AS SavePath,
    --d.BackedupPath AS RemotePath,
    --d.Size AS Size
    d.*
FROM RecursiveFolders f 
LEFT JOIN {nameof(SubFile)} d ON d.FolderId = f.Id 
WHERE d.IsBackedup = 1 
ORDER BY f.Id ASC;";
                
                // The files are selected by IsBackedup alone, so backed-up files that were never
                // trashed are also queued for download. Skip keeps any existing local copies.
                var fileList = _localSql.ExecuteQueryAndFetchDataAnyType<SubFile>(query);
                
                // Called before this run's files are added to _unMarkDeleteFiles.
                CheckUnMarkDeleteFile();
                foreach (var file in fileList)
                {
                    file.IsDeleted = false;
                    file.CompletelyRemoved = false;
                    file.CompletelyRemovedDate = null;
                    file.Icon = Convert.ToInt32(FileIcon.BackedUp);
                    // Restored files are queued in _unMarkDeleteFiles instead of being saved here,
                    // while the folder above was saved directly.
                    _unMarkDeleteFiles.Add(file);
                    restoreData.Add(new DownloadData
                    {
                        FolderPath = Path.GetDirectoryName(file.Path),
                        SavePath = file.Path,
                        RemotePath = $"/{file.RootFolderId}" + file.BackedupPath,
                        Size = file.Size
                    });
                    // Called once per file with that file's FolderId, so a folder holding three
                    // files triggers three calls.
                    FolderHierarchyUnMarkDeleteUpdate(file.FolderId);
                }
            }
            return restoreData;
        }


        /// <summary>
        /// Each item is downloaded twice. It first goes under _defaultDownloadPath through
        /// FtpNowDownload, then it is restored and downloaded to its original path with Skip. For
        /// archive items, RestoreBackup returns nothing and only the first download happens.
        /// </summary>
        private async void trashBtnRestoreAndDownload_Click(object sender, EventArgs e)
        {
            if (listViewFolderTrash.SelectedItems.Count == 0)
                return;
            if (MessageBox.Show("Orjinal yolun yoksa yerine ve ayarlardan belirtilmiş indirilenler yoluna varsa üzerine yoksa onun yerine kaydedilecek! Devam Edilsin mi?", "Uyarı", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                return;

            NameValueCollection param = new NameValueCollection();
            List<DownloadData> lst = new List<DownloadData>();
            foreach (ListViewItem item in listViewFolderTrash.SelectedItems)
            {
                try
                {
                    bool isArchive = _backTrashPaths.Any() && ((BaseData)item.Tag).CheckArchive;
                    BaseData data = (BaseData)item.Tag;

                    //Önce ortak konuma indir.
                    await FtpDownload(FtpNowDownload(data.Id, isArchive, true).ToList());
                    //Geri yükle
                    var restoreData = await RestoreBackup(data.Id, isArchive);
                    await FtpDownload(restoreData, FtpLocalExists.Skip);
                }
                catch (Exception exception)
                {
                    Helper.WriteCatchLog(exception, "trashBtnRestoreAndDownload_Click");
                }
            }
        }

        /// <summary>
        /// Builds download entries that mirror each item's BackedupPath under _defaultDownloadPath.
        /// When isArchive is true, id is read as a SubFile id. Otherwise id is read as a Backup id,
        /// giving one entry if CheckArchive is set, or every backed-up file below the folder.
        /// </summary>
        private IEnumerable<DownloadData> FtpNowDownload(int id, bool isArchive, bool whichType)
        {
            List<DownloadData> datas = new List<DownloadData>();
            if (!isArchive)
            {

                Backup backup = _localSql.FetchSingle<Backup>($"SELECT * FROM {nameof(Backup)} WHERE Id={id} LIMIT 1");
                if (backup.CheckArchive)
                {
                    // FolderPath is the download root itself, and the file keeps its backed-up
                    // relative path under it.
                    datas.Add(new DownloadData
                    {
                        FolderPath = _defaultDownloadPath,
                        SavePath = _defaultDownloadPath + backup.BackedupPath,
                        RemotePath = $"/{backup.Id}" + backup.BackedupPath,
                        Size = backup.Size
                    });
                }
                else
                {
                    // Quotes are doubled because the path is pasted into a SQL string literal. For
                    // example, C:\O'Neil becomes C:\O''Neil. A null path becomes null here, which
                    // string interpolation inserts as empty text.
                    var escapedDownloadPath = _defaultDownloadPath?.Replace("'", "''");
                    // The download paths are built in SQL with || concatenation. Each file's
                    // RemotePath is "/" plus its RootFolderId plus its BackedupPath.
                    var query = $@"WITH RecursiveFolders AS (
    -- Ana klasörü bul
    SELECT * FROM {nameof(Backup)} WHERE Id = {backup.Id}

    UNION ALL

    -- Alt klasörleri bul
    SELECT f.* FROM {nameof(Backup)} f
    INNER JOIN RecursiveFolders rf ON f.UstId = rf.Id
)
SELECT 
    '{escapedDownloadPath}' || f.BackedupPath AS FolderPath,
    '{escapedDownloadPath}' || f.BackedupPath || '/' || d.Name AS SavePath,
    '/' || d.RootFolderId || d.BackedupPath AS RemotePath,
    d.Size AS Size
FROM RecursiveFolders f 
LEFT JOIN {nameof(SubFile)} d ON d.FolderId = f.Id 
WHERE d.IsBackedup = 1
ORDER BY f.Id ASC;";


                    datas.AddRange(_localSql.ExecuteQueryAndFetchDataAnyType<DownloadData>(query));
                }
            }
            else
            {
                // In archive mode, the file's folder is loaded to place the file under that
                // folder's BackedupPath inside the download root.
                SubFile subFile = _localSql.FetchSingle<SubFile>($"SELECT * FROM {nameof(SubFile)} WHERE Id={id} LIMIT 1");
                Backup folder = _localSql.FetchSingle<Backup>($"SELECT * FROM {nameof(Backup)} WHERE Id={subFile.FolderId} LIMIT 1");
                // For example, with root D:\Down, folder path "/docs" and name a.txt, the file is
                // saved as D:\Down/docs/a.txt.
                datas.Add(new DownloadData
                {
                    FolderPath = _defaultDownloadPath + folder.BackedupPath,
                    SavePath = _defaultDownloadPath + folder.BackedupPath + "/" + subFile.Name,
                    RemotePath = $"/{subFile.RootFolderId}" + subFile.BackedupPath,
                    Size = subFile.Size
                });
            }

            return datas;
        }
        /// <summary>
        /// Downloads the selected items without restoring them. The archive flag is whether
        /// _backTrashPaths has entries, without checking each item's CheckArchive.
        /// </summary>
        private async void trashBtnDownload_Click(object sender, EventArgs e)
        {
            if (listViewFolderTrash.SelectedItems.Count > 0)
                await FtpDownload(CollectDownloadData(listViewFolderTrash.SelectedItems, _backTrashPaths.Any(), true));
        }

        #region EventFunctions

        /// <summary>
        /// Refuses while a complete removal is running. The button stays disabled while the dialog
        /// is open, and the chosen path is added with true for a folder.
        /// </summary>
        private void tsBtnFolderAdd_Click(object sender, EventArgs e)
        {
            if (_isSubControl)
            {
                MessageBox.Show("Devam eden işleminiz var! işlemler bittikten sonra deneyin.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                tsBtnFolderAdd.Enabled = false;
                selectFolder.RootFolder = Environment.SpecialFolder.Desktop;
                selectFolder.ShowNewFolderButton = true;
                if (selectFolder.ShowDialog() == DialogResult.OK)
                {
                    FileOrFolderAdd(selectFolder.SelectedPath, true);
                }

                tsBtnFolderAdd.Enabled = true;
            }
        }
        private void tsBtnRefresh_Click(object sender, EventArgs e)
        {
            ListRefresh();
        }
        /// <summary>
        /// Picks the back stack by the selected tab's Name, passing true for the folder list and
        /// false for the trash. Any other tab does nothing.
        /// </summary>
        private void tsBtnBack_Click(object sender, EventArgs e)
        {
            switch (tabControl1.SelectedTab.Name)
            {
                case "tabPage1":
                    HandleTabSelection(_backFolderPaths, true);
                    break;
                case "tabPage2":
                    HandleTabSelection(_backTrashPaths, false);
                    break;
            }
        }
        /// <summary>
        /// Same guard as the folder button, but adds the chosen file with false.
        /// </summary>
        private void tsBtnFileAdd_Click(object sender, EventArgs e)
        {
            if (_isSubControl)
            {
                MessageBox.Show("Devam eden işleminiz var! işlemler bittikten sonra deneyin.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                tsBtnFileAdd.Enabled = false;
                if (selectFile.ShowDialog() == DialogResult.OK)
                    FileOrFolderAdd(selectFile.FileName, false);
                tsBtnFileAdd.Enabled = true;
            }
        }

        private void ctxMenuGeneralSettings_Click(object sender, EventArgs e)
        {
            new GeneralSettings().ShowDialog();
        }

        /// <summary>
        /// Removes the Token value from HKCU\Software\CloudService and clears AuthData.Token, then
        /// closes this form and opens a new Login window with the same icon. OpenSubKey returns
        /// null when the key is missing, and DeleteValue throws when the value is absent.
        /// </summary>
        private void ctxMenuLogout_Click(object sender, EventArgs e)
        {
            Login.IsLogin = false;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\CloudService\\", true))
            {
                key.DeleteValue("Token");
                AuthData.Token = null;

                _isLogin = false;
                Close();
                new Login { Icon = Icon }.Show();
                Enabled = false;
            }
        }

        #endregion

    }
}

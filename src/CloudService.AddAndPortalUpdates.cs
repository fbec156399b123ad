/*
 * Adds a folder or a single file to the backup set and keeps the server and the local SQLite
 * tables in step. The _isSubControl flag allows only one add at a time. A folder is first
 * screened: paths under the Windows folder, drive roots, trees that cannot be fully read and
 * already-stored paths are refused. It is then sent to the server as a root Backup row, any
 * earlier roots under it are moved on FTP, and the server's copy is saved locally. Its subfolders
 * are then scanned and sent in batches. Each Fetch* method sends a list to one server command in
 * batches of 500, then writes or deletes local rows when a batch succeeds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Serilog;
using FluentFTP;
using SybeFen.Functions;
using SybeFen.Functions.Ftp;
using SybeFen.Functions.ServiceCommand;
using SybeFen.Functions.SQLite;
using SybeFen.Models;
using SybeFen.Models.Dtos;

namespace SybeFen;

public partial class CloudService : Form
{
    /// <summary>
    /// Being async void, this cannot be awaited by its caller, so _isSubControl is what stops a
    /// second add from starting while this one waits on the server.
    /// </summary>
    private async void FileOrFolderAdd(string path, bool isFolder)
    {
        // Another operation holds the flag, so it is left untouched here; only the operation that
        // set it clears it.
        if (_isSubControl)
        {
            MessageBox.Show("Devam eden işleminiz var! işlemler bittikten sonra deneyin.", @"Uyarı",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Set before the first await; every early return below clears it again, and the end of the
        // method clears it for all other paths.
        _isSubControl = true;
        if (isFolder)
        {
            // Sistem Klasörü Kontrolü
            var sysDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // Anything under the Windows folder is refused, not just System32. Where there is no
            // Windows folder (Mono on Linux gives an empty path) no folder is refused here.
            if (sysDir != "" && path.StartsWith(sysDir, StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show("Sistem klasörü seçilemez!", @"Warning", MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                _isSubControl = false;
                return;
            }

            // Disk Seçimi Kontrolü
            if (IsPathADrive(path))
            {
                // Reached when IsPathADrive accepts the path, so a whole drive such as C:\ is
                // refused and only folders on it can be added.
                MessageBox.Show("Sybefen disk üzerinden tarama yapmaz. sadece klasör seçimi yapınız!", @"Uyarı",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _isSubControl = false;
                return;
            }

            try
            {
                var dirInfo = new DirectoryInfo(path);
                // The file list is thrown away; the recursive walk is a probe that throws
                // UnauthorizedAccessException if any file or subfolder cannot be read, so the
                // folder is refused as a whole rather than backed up in part.
                _ = dirInfo.GetFiles("*.*", SearchOption.AllDirectories);
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show(
                    @"Seçilen klasöre veya içindeki bazı dosya/klasörlere erişim izni olmadığı için eklenemiyor.",
                    @"Erişim Hatası", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _isSubControl = false;
                return;
            }
            catch (DirectoryNotFoundException)
            {
                MessageBox.Show("Seçilen klasör bulunamadı veya erişilemiyor.", @"Klasör Bulunamadı",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
                _isSubControl = false;
                return;
            }
            catch (Exception ex)
            {
                // Diğer potansiyel dosya sistemi hatalarıyla başa çıkmak için genel bir yakalama
                var eMessage = Helper.GetExceptionInner(ex);
                // Only unexpected errors are also logged through Client.SetLog; the access and
                // not-found cases above are just shown to the user.
                Client.SetLog(Enums.LogType.Error, "Klasor eklemede hata oluştu! (" + eMessage + ")", true);
                MessageBox.Show($@"Beklenmeyen bir hata oluştu: {ex.Message}", @"Hata", MessageBoxButtons.OK,
                    MessageBoxIcon.Stop);
                _isSubControl = false;
                return;
            }

            // Single quotes are doubled so a path holding an apostrophe stays one SQL string
            // literal; the check matches any Backup row whose Path is exactly the chosen path.
            var query = "SELECT COUNT(*) FROM Backup WHERE Path='" + path.Replace("'", "''") + "'";
            if (_localSql.CheckIfExists(query))
            {
                MessageBox.Show(@"Seçtiğiniz klasör yedekleriniz içinde zaten var!", @"Uyarı", MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                _isSubControl = false;
                return;
            }

            var directoryInfo = new DirectoryInfo(path);
            // The probe above already threw DirectoryNotFoundException for a missing folder, so
            // the else branch is reached only if the folder disappears between the two checks.
            if (directoryInfo.Exists)
            {
                #region ADD TO SQLITE

                // The separator and a trailing % match the folders under the chosen one: any
                // earlier root backup lying under it counts, a sibling whose name only starts the
                // same does not. If one is found, the new root is marked as already backed up and
                // its older roots are moved under it.
                var anySubData = _localSql.CheckIfExists("SELECT COUNT(*) FROM Backup WHERE Path LIKE '" +
                                                         directoryInfo.FullName.Replace("'", "''") +
                                                         Path.DirectorySeparatorChar + "%' AND UstId=0 AND IsBackedup=1");
                // UstId 0 makes this a root row, and BackedupPath is the folder name under "/", so
                // D:\Docs\Work gives "/Work". LastBackup stays DateTime.MinValue unless anySubData
                // holds. Later steps use the server's returned record, not this object.
                var root = new Backup
                {
                    LastModifyDate = Helper.RoundMilliSecond(directoryInfo.LastWriteTime),
                    Name = directoryInfo.Name,
                    Path = directoryInfo.FullName,
                    BackedupPath = "/" + directoryInfo.Name,
                    FileAttribute = FileAttributes.Directory,
                    IsBackedup = anySubData,
                    LastBackup = anySubData ? Helper.RoundMilliSecond(DateTime.Now) : DateTime.MinValue,
                    UstId = 0,
                    Icon = (int)Enums.IconIndex.Default
                };
                //Send Add Request And Fetch Response
                var (responseBackup, isSuccess, message) =
                    await Client.SendAsync<Backup>(Param.AddBackupData, root);

                // When the server refuses, its message is shown and nothing is written to the
                // local tables.
                if (!isSuccess)
                {
                    MessageBox.Show(message, @"Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _isSubControl = false;
                    return;
                }

                try
                {
                    #region CheckAnySubData

                    // Check For Any SubData and if Targeted to New Backup Data (SUB DATA MOVE STARTED) 
                    await CheckAnySubDataAndMove(responseBackup, anySubData);

                    #endregion

                    #region SaveDataToLocal

                    // Saved only after CheckAnySubDataAndMove returns; if the move throws, control
                    // jumps to the catch below and this local insert is skipped even though the
                    // server already accepted the root.
                    _localSql.InsertOrUpdateData([responseBackup]);

                    #endregion

                    // Backup Alındığı İçin Data Leri Dosya Var Mı Yok İse insert yoksa update yap
                    var task = Task.Run(async () =>
                    {
                        // Runs on a thread-pool thread, so the recursive Directory.GetDirectories
                        // walk does not block the form. The subfolder list is built first and then
                        // sent in batches, and ProcessDataControl runs only after every batch has
                        // been sent.
                        var backups = await ProcessDirectory(responseBackup);
                        //Fetch New Backup Datas
                        await FetchNewBackupData(backups);
                        // Backup Alındığı İçin Backup varsa IsBackedup true yap yok ise dosya sahi mi yani var mı diye bakıp durumlarını güncelle
                        await ProcessDataControl();
                    });
                    // WhenAll over a single task is the same as awaiting it; an exception from any
                    // of the three steps surfaces here and goes to the catch.
                    await Task.WhenAll(task);
                }
                catch (Exception ex)
                {
                    // An FTP or file system failure while moving older roots or scanning the
                    // folder is reported; the guard is reset below.
                    var eMessage = Helper.GetExceptionInner(ex);
                    Client.SetLog(Enums.LogType.Error, "Klasor eklemede hata oluştu! (" + eMessage + ")", true);
                    MessageBox.Show($@"Beklenmeyen bir hata oluştu: {eMessage}", @"Hata", MessageBoxButtons.OK,
                        MessageBoxIcon.Stop);
                }

                #endregion
            }
            else
                MessageBox.Show("Böyle Bir Klasör Yok", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        else
        {
            try
            {
                var fileInfo = new FileInfo(path);

                if (fileInfo.Exists)
                {
                    // Only the file's direct parent folder is looked up in Backup, and the file
                    // itself in SubFile; e.g. adding D:\Docs\a.txt is refused while D:\Docs is
                    // stored.
                    var parentQuery = "SELECT COUNT(*) FROM Backup WHERE Path='" +
                                      fileInfo.DirectoryName?.Replace("'", "''") + "' LIMIT 1";
                    var fileQuery = "SELECT COUNT(*) FROM SubFile WHERE Path='" +
                                    fileInfo.FullName.Replace("'", "''") + "' LIMIT 1";
                    var isParentTracked = _localSql.CheckIfExists(parentQuery);
                    var isFileTracked = _localSql.CheckIfExists(fileQuery);

                    if (!isParentTracked && !isFileTracked)
                    {
                        #region ADD TO SQLITE

                        // A lone file is sent as a Backup row of its own, carrying the Archive
                        // attribute and its byte length as Size, with IsBackedup false.
                        var file = new Backup()
                        {
                            LastModifyDate = Helper.RoundMilliSecond(fileInfo.LastWriteTime),
                            Name = fileInfo.Name,
                            Path = fileInfo.FullName,
                            BackedupPath = "/" + fileInfo.Name,
                            Icon = 3,
                            FileAttribute = FileAttributes.Archive,
                            Size = fileInfo.Length,
                            IsBackedup = false
                        };
                        var (responseBackup, isSuccess, message) =
                            await Client.SendAsync<Backup>(Param.AddBackupData, file);

                        if (!isSuccess)
                        {
                            MessageBox.Show(message, @"Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            _isSubControl = false;
                            return;
                        }

                        #region SaveDataToLocal

                        _localSql.InsertOrUpdateData([responseBackup]);

                        #endregion

                        #endregion
                    }
                    else
                        MessageBox.Show(
                            @"Eklemeye çalıştığınız dosya diğer yedeklerinizin içinde yer aldığı için eklenemez",
                            "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                    MessageBox.Show("Böyle Bir Dosya Yok", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception e)
            {
                // Covers failures from FileInfo, the SQLite checks and the server call; the flag
                // is cleared after the branch.
                var eMessage = Helper.GetExceptionInner(e);
                Client.SetLog(Enums.LogType.Error, "Dosya eklemede Hata Oluştu! (" + eMessage + ")", true);
                MessageBox.Show($@"Beklenmeyen bir hata oluştu: {eMessage}", @"Hata", MessageBoxButtons.OK,
                    MessageBoxIcon.Stop);
            }
        }

        // Reached after every non-returning branch, including the "not found" messages and the
        // caught file and folder errors.
        _isSubControl = false;
    }

    /// <summary>
    /// Moves the remote content of earlier folder roots that lie under the new root into the new
    /// root's remote folder. Returns before opening any FTP connection when anySubData is false.
    /// One connection is shared by all moves, but a failure to connect propagates to the caller.
    /// </summary>
    private async Task CheckAnySubDataAndMove(Backup newBackup, bool anySubData,
        CancellationToken token = default)
    {
        if (!anySubData) return;
        // Same LIKE condition as the anySubData check in FileOrFolderAdd, so the rows fetched are
        // the ones that set the flag.
        var subDatas = _localSql.ExecuteQueryAndFetchData<Backup>(
            "SELECT * FROM Backup WHERE Path LIKE '" + newBackup.Path?.Replace("'", "''") +
            Path.DirectorySeparatorChar + "%' AND UstId=0 AND IsBackedup=1");
        using var conn = new AsyncFtpClient();
        FtpConfig.ConfigureConnection(conn);
        await conn.Connect(token);
        // Fetch Backup is Directory
        foreach (var subData in subDatas.Where(subData => subData.CheckDirectory))
            // Fetch Create a Directory 
            try
            {
                var subPath = subData.Path;
                var newPath = newBackup.Path;
                // Example: new root D:\Docs and earlier root D:\Docs\Work\A give "\Work\A" after
                // Substring, then "/Work/A", and "Work/A" once the leading slash is removed below.
                // The LIKE condition includes the separator, so this leading slash is always
                // present.
                var relativePath = subPath.Substring(newPath.Length) // Kök yolu kaldır
                    .Replace(@"\", "/"); // Ters eğik çizgileri ileri eğik çizgiye dönüştür

                if (relativePath.StartsWith("/"))
                    // Başındaki ileri eğik çizgiyi kaldır
                    relativePath = relativePath.Substring(1);

                // With new root Id 7 and BackedupPath "/Docs", the target is "/7/Docs/Work/A"; an
                // earlier root with Id 3 and BackedupPath "/A" has its content at "/3/A".
                var newRemotePath = $"/{newBackup.Id}{newBackup.BackedupPath}/{relativePath}"; // Örnek: /app/a
                // Each step runs only if the one before returned true: the old folder may never
                // have been uploaded, and the whole "/{Id}" folder of the old root is deleted only
                // after a successful move. CreateDirectory is called without the shared
                // connection.
                var oldRemotePath = $"/{subData.Id}{subData.BackedupPath}"; // Örnek: /app/test/a

                // Eski Ftp de var mı kontrol et olmayadabilir
                if (await FtpConnection.DirectoryExists(oldRemotePath, conn, token))
                    //Yeni Ftp de oluştur yeni şeyi
                    if (await FtpConnection.CreateDirectory(newRemotePath))
                        // Eski Ftp deki datayı  yeniye taşı
                        if (await FtpConnection.MoveDirectory(oldRemotePath, newRemotePath, conn, token))
                            await FtpConnection.DeleteDirectory($"/{subData.Id}", conn, token);
            }
            catch (Exception e)
            {
                // A failure on one earlier root is logged and the loop goes on to the next.
                Helper.WriteCatchLog(e, "CheckAnySubDataAndMove");
            }

        // Skipped if an exception escapes the loop; the using declaration still disposes the
        // client.
        await conn.Disconnect(token);
    }

    /// <summary>
    /// GetRange with Math.Min splits the list, so 1,234 folders go as 500, 500 and 234, and an
    /// empty list sends nothing. The list the server returns (Item1) is stored, not the batch sent.
    /// A one-second pause follows every batch, including the last.
    /// </summary>
    private async Task FetchNewBackupData(List<Backup> backups)
    {
        const int batchSize = 500; // Her seferde gönderilecek veri boyutu

        for (var i = 0; i < backups.Count; i += batchSize)
        {
            var batch = backups.GetRange(i, Math.Min(batchSize, backups.Count - i));

            var result = await Client.SendAsync<List<Backup>>(Param.SubFolderAdd, batch);
            if (result.Item2)
                _localSql.InsertOrUpdateData(result.Item1);
            await Task.Delay(TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>
    /// Same batching as FetchNewBackupData, for SubFile rows sent with FileAdd; again the server's
    /// returned list is what gets stored.
    /// </summary>
    private async Task FetchNewFileData(List<SubFile> files)
    {
        const int batchSize = 500;
        for (var i = 0; i < files.Count; i += batchSize)
        {
            var batch = files.GetRange(i, Math.Min(batchSize, files.Count - i));

            var result = await Client.SendAsync<List<SubFile>>(Param.FileAdd, batch);
            if (result.Item2)
                _localSql.InsertOrUpdateData(result.Item1);
            await Task.Delay(TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>
    /// Only the success flag Item2 is read. The batch as sent is written locally, and a failed
    /// batch is skipped without retry while the loop continues.
    /// </summary>
    private async Task FetchBackedupUpdateFileData(List<SubFile> files)
    {
        const int batchSize = 500;
        for (var i = 0; i < files.Count; i += batchSize)
        {
            var batch = files.GetRange(i, Math.Min(batchSize, files.Count - i));

            var result = await Client.SendAsync<List<SubFile>>(Param.FileBackedupUpdate, batch);
            if (result.Item2)
                _localSql.InsertOrUpdateData(batch);
            await Task.Delay(TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>
    /// Same pattern as FetchBackedupUpdateFileData, sent with FileUpdate; the local rows take the
    /// values from the batch sent.
    /// </summary>
    private async Task FetchUpdateFileData(List<SubFile> files)
    {
        const int batchSize = 500;
        for (var i = 0; i < files.Count; i += batchSize)
        {
            var batch = files.GetRange(i, Math.Min(batchSize, files.Count - i));

            var result = await Client.SendAsync<List<SubFile>>(Param.FileUpdate, batch);
            if (result.Item2)
                _localSql.InsertOrUpdateData(batch);
            await Task.Delay(TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>
    /// Same pattern, sent with FileMarkDeleteUpdate; local rows are updated from the batch only
    /// after the server reports success.
    /// </summary>
    private async Task FetchMarkDeleteUpdateFileData(List<SubFile> files)
    {
        const int batchSize = 500;
        for (var i = 0; i < files.Count; i += batchSize)
        {
            var batch = files.GetRange(i, Math.Min(batchSize, files.Count - i));

            var result = await Client.SendAsync<List<SubFile>>(Param.FileMarkDeleteUpdate, batch);
            if (result.Item2)
                _localSql.InsertOrUpdateData(batch);
            await Task.Delay(TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>
    /// Same pattern, sent with FileUnMarkDeleteUpdate.
    /// </summary>
    private async Task FetchUnMarkDeleteUpdateFileData(List<SubFile> files)
    {
        const int batchSize = 500;
        for (var i = 0; i < files.Count; i += batchSize)
        {
            var batch = files.GetRange(i, Math.Min(batchSize, files.Count - i));

            var result = await Client.SendAsync<List<SubFile>>(Param.FileUnMarkDeleteUpdate, batch);
            if (result.Item2)
                _localSql.InsertOrUpdateData(batch);
            await Task.Delay(TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>
    /// Same pattern for VersionedFileData rows, sent with UpdateVersionFile.
    /// </summary>
    private async Task FetchUpdateVersionFileData(List<VersionedFileData> files)
    {
        const int batchSize = 500; 
        for (var i = 0; i < files.Count; i += batchSize)
        {
            var batch = files.GetRange(i, Math.Min(batchSize, files.Count - i));

            var result = await Client.SendAsync<List<VersionedFileData>>(Param.UpdateVersionFile, batch);
            if (result.Item2)
                _localSql.InsertOrUpdateData(batch);
            await Task.Delay(TimeSpan.FromSeconds(1));
        }
    }
    /// <summary>
    /// Only Item2 of the reply is read, so its List&lt;SubFile&gt; type argument does not affect
    /// what is stored; the Backup batch sent is written locally.
    /// </summary>
    private async Task FetchUpdateBackupData(List<Backup> backups)
    {
        const int batchSize = 500;
        for (var i = 0; i < backups.Count; i += batchSize)
        {
            var batch = backups.GetRange(i, Math.Min(batchSize, backups.Count - i));

            var result = await Client.SendAsync<List<SubFile>>(Param.BackupUpdate, batch);
            if (result.Item2)
                _localSql.InsertOrUpdateData(batch);
            await Task.Delay(TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>
    /// After the server confirms a batch, the same Ids are deleted from the local SubFile table.
    /// Ids are quoted as literals, so Ids 5 and 9 give "DELETE FROM SubFile WHERE Id IN ('5',
    /// '9')"; the IN list is never empty because a batch holds at least one item.
    /// </summary>
    private async Task FetchRemoveFileData(List<SubFile> files)
    {
        const int batchSize = 500;
        for (var i = 0; i < files.Count; i += batchSize)
        {
            var batch = files.GetRange(i, Math.Min(batchSize, files.Count - i));

            var result = await Client.SendAsync<List<SubFile>>(Param.FileRemove, batch);
            if (result.Item2)
            {
                var query = $"DELETE FROM SubFile WHERE Id IN ({string.Join(", ",
                    batch.Select(b => $"'{b.Id}'"))})";

                await _localSql.ExecuteNonQueryAsync(query, true);
            }

            await Task.Delay(TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>
    /// Same as FetchRemoveFileData, for root or folder rows in the Backup table, sent with
    /// BackupRemove.
    /// </summary>
    private async Task FetchRemoveBackupData(List<Backup> backups)
    {
        const int batchSize = 500;
        for (var i = 0; i < backups.Count; i += batchSize)
        {
            var batch = backups.GetRange(i, Math.Min(batchSize, backups.Count - i));
            var result = await Client.SendAsync<List<Backup>>(Param.BackupRemove, batch);
            if (result.Item2)
            {
                var query = $"DELETE FROM Backup WHERE Id IN ({string.Join(", ",
                    batch.Select(b => $"'{b.Id}'"))})";
                await _localSql.ExecuteNonQueryAsync(query, true);
            }

            await Task.Delay(TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>
    /// One server call per batch of mixed items; on success each type is deleted from its own
    /// table. BackupData and Folder both map to Backup, SubFile to SubFile, and VersionFile to
    /// VersionedFileData. Items of any other type are sent but not deleted locally. Each Any check
    /// keeps its IN list from being empty.
    /// </summary>
    private async Task FetchSuccessDeleteData(List<DeleteData> deleteDatas)
    {
        const int batchSize = 500;
        for (var i = 0; i < deleteDatas.Count; i += batchSize)
        {
            var batch = deleteDatas.GetRange(i, Math.Min(batchSize, deleteDatas.Count - i));

            var result = await Client.SendAsync<List<Backup>>(Param.SuccessDeleteData, batch);
            if (result.Item2)
            {
                #region Local Backup

                // When any item in the batch has this type, only the Ids of the items of this
                // type are used in the delete.
                if (batch.Any(b => b.DeleteDataType == Enums.DeleteDataType.BackupData))
                {
                    var query = $"DELETE FROM Backup WHERE Id IN ({string.Join(", ",
                        batch.Where(b => b.DeleteDataType == Enums.DeleteDataType.BackupData).Select(b => $"'{b.Id}'"))})";

                    await _localSql.ExecuteNonQueryAsync(query, true);
                }

                #endregion

                #region Local SubFile

                if (batch.Any(b => b.DeleteDataType == Enums.DeleteDataType.SubFile))
                {
                    var query = $"DELETE FROM SubFile WHERE Id IN ({string.Join(", ",
                        batch.Where(b => b.DeleteDataType == Enums.DeleteDataType.SubFile).Select(b => $"'{b.Id}'"))})";

                    await _localSql.ExecuteNonQueryAsync(query, true);
                }

                #endregion

                #region Local Folder

                // Folder items share the Backup table with BackupData items but are deleted in a
                // separate statement.
                if (batch.Any(b => b.DeleteDataType == Enums.DeleteDataType.Folder))
                {
                    var query = $"DELETE FROM Backup WHERE Id IN ({string.Join(", ",
                        batch.Where(b => b.DeleteDataType == Enums.DeleteDataType.Folder).Select(b => $"'{b.Id}'"))})";

                    await _localSql.ExecuteNonQueryAsync(query, true);
                }

                #endregion

                #region Local VersionControl

                if (batch.Any(b => b.DeleteDataType == Enums.DeleteDataType.VersionFile))
                {
                    var query = $"DELETE FROM VersionedFileData WHERE Id IN ({string.Join(", ",
                        batch.Where(b => b.DeleteDataType == Enums.DeleteDataType.VersionFile).Select(b => $"'{b.Id}'"))})";

                    await _localSql.ExecuteNonQueryAsync(query, true);
                }

                #endregion
            }

            await Task.Delay(TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>
    /// Merges two sources: the subfolders now on disk under the root, and the Backup paths already
    /// stored under it, excluding the root row itself. Stored paths come first, so a folder that is
    /// both stored and on disk appears twice, and a stored folder that is gone from disk is still
    /// included.
    /// </summary>
    private async Task<List<Backup>> ProcessDirectory(Backup root)
    {
        // Throws if access is denied anywhere in the tree. The tree walk in FileOrFolderAdd covers
        // the same ground earlier.
        var directories = Directory.GetDirectories(root.Path, "*", SearchOption.AllDirectories);
        // The separator before % limits the match to folders inside the root, e.g. D:\Docs\
        // matches D:\Docs\Work but not D:\Docs2.
        var folderPaths =
            await _localSql.QueryResults(
                $"SELECT Path FROM {nameof(Backup)} WHERE Path LIKE '{root.Path.Replace("'", "''")}{Path.DirectorySeparatorChar}%' AND Id!={root.Id}");
        
        folderPaths.AddRange(directories);
        return NewBackupData(folderPaths.ToArray(), root);
    }

    /// <summary>
    /// Reloads the list view for the selected tab: tabPage1 uses _backFolderPaths, tabPage2 uses
    /// _backTrashPaths, and any other tab leaves an empty list. An empty history shows the root
    /// list, otherwise the last stored entry is reopened. The refresh controls are disabled and
    /// hidden here.
    /// </summary>
    private void ListRefresh()
    {
        lvCtxMenuItemYenile.Enabled = false;
        tsBtnRefresh.Enabled = false;
        tsBtnRefresh.Visible = false;
        var basePathsList = new List<BaseData>();
        switch (tabControl1.SelectedTab.Name)
        {
            case "tabPage1":
                // Assigns the field's list itself, not a copy, so Last() reads the current end of
                // that history.
                basePathsList = _backFolderPaths;
                break;
            case "tabPage2":
                basePathsList = _backTrashPaths;
                break;
        }

        if (basePathsList.Count == 0)
            RootList();
        else
            ListFoldersAndFiles(basePathsList.Last(), false);

        listViewFolders.Refresh();
    }
}

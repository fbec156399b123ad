/*
 * Runs the context-menu actions of the folder list in the CloudService form: deleting selected
 * entries, opening their settings, refreshing, backing up, downloading, opening a folder in
 * Explorer, and downloading one stored version of a file. The delete and backup handlers share the
 * _isSubControl flag, which marks a long job as running, and delete refuses to start while it is
 * set. Heavy work runs on the thread pool through Task.Run, and the handlers await it before
 * restoring the list on the UI thread. Delete reads the local SQLite tables through _localSql and
 * passes the changed rows to the Fetch* update and remove methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows.Forms;
using FluentFTP;
using SybeFen.Functions;
using SybeFen.Functions.SQLite;
using SybeFen.Models;
using Microsoft.Extensions.Logging;

namespace SybeFen;

public partial class CloudService : Form
{
    #region Olaylar
    private async void lvCtxMenuItemSil_Click(object sender, EventArgs e)
    {
        // Guards against starting a delete while another delete or a backup still holds the busy
        // flag.
        if (_isSubControl)
        {
            MessageBox.Show(@"Devam eden isleminiz var?", @"Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        if (listViewFolders.SelectedItems.Count == 0) SystemSounds.Exclamation.Play();
        else
        {
            if (MessageBox.Show(@"Emin misiniz?", @"Uyarı", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;
            var selectedItems = listViewFolders.SelectedItems;
            // Selection is non-empty here, so this always disables the list until the work below
            // finishes.
            listViewFolders.Enabled = selectedItems.Count <= 0;
            _isSubControl = true;
            // Status text shown elsewhere while the delete runs; it is cleared again at the end.
            _checkedFolder = "İşlemler yapılıyor lütfen bekleyiniz...";
            foreach (ListViewItem item in selectedItems)
            {
                // Each item's work is awaited before the next starts, so selected items are
                // deleted one at a time, not in parallel.
                var task = Task.Run(async () =>
                {
                    var data = (Backup)item.Tag;
                    //Dosya mı
                    if (data.CheckArchive)
                    {
                        // A single file that was backed up stays as a deleted record with icon 5
                        // and a deletion date; one never backed up has its row removed outright.
                        if (data.IsBackedup)
                        {
                            data.IsDeleted = true;
                            data.Icon = 5;
                            data.DeletionDate = DateTime.Now;
                            await FetchUpdateBackupData(new List<Backup>(1) { data });


                            //Versiyon dosyalarını silinmiş olarak değiştir.
                            var vsFiles = _localSql.ExecuteQueryAndFetchData<VersionedFileData>(
                                $"SELECT * FROM {nameof(VersionedFileData)} WHERE IsRootFile=1 AND RootId={data.Id}");
                            // Only the version rows flagged IsRootFile=1 under this root id are
                            // marked deleted here; folders handle IsRootFile=0 rows below.
                            foreach (var versionedFileData in vsFiles) versionedFileData.IsDeleted = true;
                            await FetchUpdateVersionFileData(vsFiles);
                        }
                        else
                        {
                            await FetchRemoveBackupData(new List<Backup>(1) { data });
                        }

                        // Ends the work for a file, so the folder queries below run only for
                        // folders.
                        return;
                    }

                    //Yedeklenmiş dosyaları veri tabanından sil
                    var backedupFilesQuery = $@"WITH RecursiveFolders AS (
    -- Ana klasörü bul
    SELECT Id, BackedupPath, UstId, IsBackedup
    FROM {nameof(Backup)}
    WHERE Id = {data.Id}

    UNION ALL

    -- Alt klasörleri bul
    SELECT f.Id, f.BackedupPath, f.UstId, f.IsBackedup
    FROM {nameof(Backup)} f
    INNER JOIN RecursiveFolders rf ON f.UstId = rf.Id
)
SELECT  d.*
FROM RecursiveFolders f 
LEFT JOIN {nameof(SubFile)} d ON d.FolderId = f.Id 
WHERE (d.RootFolderId = {data.Id} OR f.Id = {data.Id}) AND d.IsBackedup=1 ORDER BY f.Id DESC;";

                    var nonBackedupFilesQuery = $@"WITH RecursiveFolders AS (
    -- Ana klasörü bul
    SELECT Id, BackedupPath, UstId, IsBackedup
    FROM {nameof(Backup)}
    WHERE Id = {data.Id}

    UNION ALL

    -- Alt klasörleri bul
    SELECT f.Id, f.BackedupPath, f.UstId, f.IsBackedup
    FROM {nameof(Backup)} f
    INNER JOIN RecursiveFolders rf ON f.UstId = rf.Id
)
SELECT  d.*
FROM RecursiveFolders f 
LEFT JOIN {nameof(SubFile)} d ON d.FolderId = f.Id 
WHERE (d.RootFolderId = {data.Id} OR f.Id = {data.Id}) AND d.IsBackedup=0 ORDER BY f.Id DESC;";

                    var nonBackupDataQuery = $@"WITH RecursiveFolders AS (
    -- Ana klasörü bul
    SELECT *--Id, BackedupPath, UstId, IsBackedup
    FROM {nameof(Backup)}
    WHERE Id = {data.Id}

    UNION ALL

    -- Alt klasörleri bul
    SELECT f.*--f.Id, f.BackedupPath, f.UstId, f.IsBackedup
    FROM {nameof(Backup)} f
    INNER JOIN RecursiveFolders rf ON f.UstId = rf.Id
)
SELECT  f.*
FROM RecursiveFolders f
WHERE f.IsBackedup=0 ORDER BY f.Id DESC";


                    // All three queries walk the folder tree downward from data.Id through UstId
                    // links; the first two return the subfiles in it that were or were not backed
                    // up, the third the folder rows never backed up. Because the WHERE filters on
                    // d columns, folders without files drop out and the LEFT JOIN acts as an inner
                    // join.
                    var backedupFiles = _localSql.ExecuteQueryAndFetchData<SubFile>(backedupFilesQuery);
                    var nonBackedupFiles = _localSql.ExecuteQueryAndFetchData<SubFile>(nonBackedupFilesQuery);
                    var nonBackupData = _localSql.ExecuteQueryAndFetchData<Backup>(nonBackupDataQuery);

                    {
                        // Collects the version rows of every backed-up file in the tree and marks
                        // them deleted, keeping them as records rather than removing them.
                        var vsFiles = _localSql.ExecuteQueryAndFetchData<VersionedFileData>(
                            "SELECT * FROM VersionedFileData WHERE IsRootFile=0 AND FileId IN (" +
                            string.Join(",", backedupFiles.Select(f => f.Id)) + ")");
                        foreach (var versionedFileData in vsFiles)
                        {
                            versionedFileData.IsDeleted = true;
                        }
                        await FetchUpdateVersionFileData(vsFiles);
                    }

                    // Includes the start folder itself; the UstId != Id condition keeps a row that
                    // names itself as parent from joining to itself again and again.
                    var backupsQuery = $@"WITH RECURSIVE FolderTree AS (
    -- Başlangıç noktası olarak belirtilen klasörü de dahil ediyoruz.
    SELECT
        b.*
    FROM
        {nameof(Backup)} b
    WHERE
        b.Id = {data.Id}  -- Başlangıç klasörünü de dahil etmek için bu satırı değiştirdik.

    UNION ALL

    -- Kendisinin UstId'si olan tüm alt klasörleri ekliyoruz.
    SELECT
        b.*
    FROM
        {nameof(Backup)} b
    INNER JOIN
        FolderTree pp ON b.UstId = pp.Id
    WHERE 
        b.UstId != b.Id
)
SELECT * FROM FolderTree ORDER BY Id DESC";

                    var backups = _localSql.ExecuteQueryAndFetchData<Backup>(backupsQuery);

                    // Backed-up files get icon 5 and folders icon 2, matching the deleted state
                    // used for a single file above.
                    foreach (var backedupFile in backedupFiles)
                    {
                        backedupFile.IsDeleted = true;
                        backedupFile.DeletionDate = DateTime.Now;
                        backedupFile.Icon = 5;
                    }

                    foreach (var backup in backups)
                    {
                        backup.IsDeleted = true;
                        backup.Icon = 2;
                        backup.DeletionDate = DateTime.Now;
                    }

                    // Backed-up rows are saved as deleted, never-backed-up rows are removed;
                    // backups holds every folder in the tree, so a never-backed-up folder is first
                    // updated at the next-but-one step and then removed by the last.
                    await FetchUpdateFileData(backedupFiles);
                    await FetchRemoveFileData(nonBackedupFiles);
                    await FetchUpdateBackupData(backups);
                    await FetchRemoveBackupData(nonBackupData);



                });
                await Task.WhenAll(task);
            }
            _checkedFolder = "";
            _isSubControl = false;
            // Reloads the list from the stored data so deleted entries show their new state.
            RootList();
            listViewFolders.Enabled = true;
        }
    }

    private void lvCtxMenuItemAyar_Click(object sender, EventArgs e)
    {
        // Opens only for a selected item.
        if (listViewFolders.SelectedItems.Count == 0)
            return;
        // With several items selected, only the first one's settings open, as a modal dialog.
        new FolderSettings((Backup)listViewFolders.SelectedItems[0].Tag).ShowDialog();
    }

    private void lvCtxMenuItemYenile_Click(object sender, EventArgs e)
    {
        ListRefresh();
    }

    private async void lvCtxMenuItemBackup_Click(object sender, EventArgs e)
    {
        try
        {
            _isSubControl = true;
            // An empty selection still goes through and passes an empty list to
            // ProcessBackupLoadData.
            var backups = listViewFolders.SelectedItems.Cast<ListViewItem>().Select(listViewItem => (Backup)listViewItem.Tag).ToList();

            var task = Task.Run(async () =>
            {
                await ProcessBackupLoadData(backups);
            });
            await Task.WhenAll(task);
            _isSubControl = false;
        }
        catch (Exception exception)
        {
            // A failed backup clears the busy flag too, so the delete handler does not keep
            // refusing with its warning.
            _isSubControl = false;
            Helper.WriteCatchLog(exception);
        }
    }

    private async void lvCtxMenuItemDownload_Click(object sender, EventArgs e)
    {
        // The second argument tells CollectDownloadData whether any paths are held in
        // _backFolderPaths.
        if(listViewFolders.SelectedItems.Count>0) await FtpDownload(CollectDownloadData(listViewFolders.SelectedItems, _backFolderPaths.Any()));
    }

    private void lvCtxMenuItemOpenFolder_Click(object sender, EventArgs e)
    {
        if (listViewFolders.SelectedItems.Count == 0)
            return;
        // The item's tooltip text serves as its local folder path; Explorer opens only when that
        // directory exists.
        if (Directory.Exists(listViewFolders.SelectedItems[0].ToolTipText))
        {
            var startInfo = new ProcessStartInfo
            {
                Arguments = listViewFolders.SelectedItems[0].ToolTipText,
                FileName = "explorer.exe"
            };

            Process.Start(startInfo);
        }
        else
        {
            MessageBox.Show(@"Böyle Bir Klasör Yok", @"Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }

    private async void VersionedSubItemOnClick(object? sender, EventArgs e)
    {
        // The clicked entry is a submenu item, and its parent menu item carries the
        // VersionedFileData in its Tag.
        var choosedItem = (ToolStripItem)sender;
        var downloadItem = choosedItem.OwnerItem;
        var versionData = (VersionedFileData)downloadItem.Tag;

        // Progress<T> built here on the UI thread runs this callback back on that thread, so it
        // may touch the labels and bar directly.
        var progress = new Progress<FtpProgress>(p =>
        {
            // Treats a progress of 100 percent as a finished transfer and fills the bar; any other
            // value is shown as is, an unknown progress (-1) as 0.
            if ((int)p.Progress == 100)
            {
                progressFtpBackup.Value = 100;
            }
            else
            {
                lblproc1.Text = p.RemotePath + " --> " + p.LocalPath;
                lblproc2.Text =
                    $@"{Helper.FormatBytes(versionData.Size)} - {p.TransferSpeedToString()} - {p.ETA}";
                progressFtpBackup.Value = Math.Max((int)p.Progress, 0);
                // When no backup job is running, the labels and bar are reset right after being
                // set, leaving the display at its idle values.
                if (_isBackupWork) return;
                lblproc1.Text = "/__________ --> /__________";
                lblproc2.Text = "00 MB - 00 MB/s - --:--:--";
                progressFtpBackup.Value = 0;
            }
        });

        var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(versionData.Name);
        var extension = Path.GetExtension(versionData.Name);



        // The version name is put between base name and extension, so a file "report.pdf" with
        // version "v2" is saved as "report-v2.pdf" under _defaultDownloadPath; the notice shows
        // only when Download returns true.
        if (await FtpConnection.Download(_defaultDownloadPath + "/" + fileNameWithoutExtension + "-" + versionData.VersionName + extension,
                versionData.RemotePath, progress))
        {
            NotifyInfo("SybeFen", versionData.Name + " İndirildi");
        }
    }
    #endregion

    protected override void Dispose(bool disposing)
    {
        // Releases the designer's component container only on an explicit dispose, not from a
        // finalizer.
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }
}

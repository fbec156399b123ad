/*
 * Handles newly created files and folders inside backed-up folders, mirroring them on the FTP
 * server. Each handler turns the server's dynamic reply `o` into a model and adds it to the shared
 * AllFileData or AllBackupData lists. File handlers can first move the current remote copy to a
 * version path, then upload the local file; after a successful upload they refresh the folder icon
 * and report "FileBackedUp" to the server with form-encoded parameters. The folder handler creates
 * the remote directory only when the root backup is already backed up.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using Serilog;
using SybeFen.Models;
using SybeFen.Functions;
using FluentFTP;
using System.Runtime.ExceptionServices;
using SybeFen.Functions.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Collections.Specialized;

namespace SybeFen
{
    public partial class CloudService : Form
    {
        private async void createdFile(IOHelper watcher, FileSystemEventArgs e, NameValueCollection param, bool isBackup, BackupTypes backupTypes, dynamic o)
        {
            // The parent is found by an exact string match between a stored backup path and the
            // full path of the new file's directory.
            Backup parentFolder = AllBackupData.Where(parent => parent.Path.Equals(new FileInfo(e.FullPath).Directory.FullName)).FirstOrDefault();
            // The file model is kept on the watcher, and its Path and BackedupPath drive the move
            // and upload below.
            watcher.subFile = ((JObject)o.file).ToObject<SubFile>();
            AllFileData.Add(watcher.subFile);
            if (isBackup)
            {
                // The collection is passed in by the caller, so it is cleared first to keep keys
                // from an earlier event out of this report.
                param.Clear();
                param.Add("folderPath", parentFolder.Path);
                param.Add("folderId", parentFolder.Id.ToString());
                param.Add("filePath", watcher.subFile.Path);
                param.Add("filId", watcher.subFile.Id.ToString());
                param.Add("backupDate", Helper.DateCultureInfoTr(DateTime.Now));

                if (o.versionedFile != null)
                {
                    // Versioning only happens for WithVersion backups; otherwise the upload simply
                    // replaces the remote file.
                    if (backupTypes == BackupTypes.WithVersion)
                    {
                        VersionedFileData versionedFile = ((JObject)o.versionedFile).ToObject<VersionedFileData>();
                        // The current remote copy is moved to the version path before the upload
                        // replaces it. The versioned entry is reported to the server only when the
                        // remote move succeeds; otherwise the file is reported without version
                        // fields.
                        if (await FtpConnection.MoveFile(watcher.subFile.BackedupPath, versionedFile.RemotePath))
                        {
                            param.Add(versionedFile.ToParamEncode());
                            param.Add("isVsFile", true.ToString());
                        }

                        versionedFile = null;
                    }
                }

                // Nothing is reported to the server when the upload fails, so "isBackedup" is only
                // ever sent as true.
                if (await FtpConnection.Upload(watcher.subFile.Path, watcher.subFile.BackedupPath, new Progress<FtpProgress>()))
                {
                    param.Add("isBackedup", true.ToString());

                    // The icon refresh is started without awaiting, so the server report is not
                    // held up by it.
                    Task.Run(() => backupIcon(parentFolder));
                    // The empty callback means the server's reply is not used.
                    await Client.ServerReq("FileBackedUp", param.ToFormUrlEncodedContent(), (object _) => { });
                }
            }
        }

        private async void createdFolder(object sender, FileSystemEventArgs e, IOHelper watcher, Backup rootBackup, dynamic o)
        {
            // The parent path is the folder path with its last backslash segment removed, e.g.
            // "C:\Data\Sub" gives "\Sub" as the segment and "C:\Data" as the result.
            string parentPath = watcher.subFolder.Path.Replace(watcher.subFolder.Path.Substring(watcher.subFolder.Path.LastIndexOf(@"\")), "");
            Backup parent = AllBackupData.Where(backup => backup.Path == parentPath).FirstOrDefault();

            // The new folder is tracked locally before any FTP work, so it stays in AllBackupData
            // even if the remote directory is not created.
            Backup subFolder = ((JObject)o.data).ToObject<Backup>();
            AllBackupData.Add(subFolder);
            if (rootBackup.IsBackedup)
            {
                if (await FtpConnection.CreateDirectory(subFolder.BackedupPath))
                {
                    // These flags and dates are set only after the remote directory exists.
                    subFolder.IsBackedup = true;
                    subFolder.IsDeleted = false;
                    subFolder.CompletelyRemoved = false;
                    subFolder.CompletelyRemovedDate = null;
                    subFolder.Icon = (int)IconIndex.Default;
                    subFolder.LastBackup = DateTime.Now;
                }
            }
        }

        private async void createdSubFile(object sender, FileSystemEventArgs e, IOHelper watcher, BackupTypes backupTypes, dynamic o)
        {
            watcher.subFile = ((JObject)o.file).ToObject<SubFile>();
            // The remote parent directory is created before the move and upload; its result is not
            // checked.
            await FtpConnection.CreateDirectory(watcher.parentFolder.BackedupPath);
            // Unlike the top-level file handler, this one builds a fresh parameter collection for
            // each event.
            NameValueCollection param = new NameValueCollection()
            {
                { "folderPath", watcher.parentFolder.Path },
                { "folderId", watcher.parentFolder.Id.ToString() },
                { "filePath", watcher.subFile.Path },
                { "filId", watcher.subFile.Id.ToString() },
                { "backupDate", Helper.DateCultureInfoTr(DateTime.Now) }
            };

            // Any current remote copy is moved to the version path before the upload replaces it.
            if (o.versionedFile != null)
            {
                if (backupTypes == BackupTypes.WithVersion)
                {
                    VersionedFileData versionedFile = ((JObject)o.versionedFile).ToObject<VersionedFileData>();
                    if (await FtpConnection.MoveFile(watcher.subFile.BackedupPath, versionedFile.RemotePath))
                    {
                        param.Add(versionedFile.ToParamEncode());
                        param.Add("isVsFile", true.ToString());
                    }
                    versionedFile = null;
                }
            }
            if (await FtpConnection.Upload(watcher.subFile.Path, watcher.subFile.BackedupPath, new Progress<FtpProgress>()))
            {
                param.Add("isBackedup", true.ToString());
                Task.Run(() => backupIcon(watcher.parentFolder));
                await Client.ServerReq("FileBackedUp", param.ToFormUrlEncodedContent(), (object _) => { });
                param = null;
            }
        }
    }
}

/*
 * Handles backup events pushed by the server for a file or a folder: the payload's file is read
 * into the shared subFile field, any earlier remote copy is moved to its version path, the local
 * file is uploaded over FTP, and the result is reported back. Both handlers read parentFolder,
 * which must already be set, and both write the shared subFile and param fields.
 */
using FluentFTP;
using FluentFTP.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using SybeFen.Functions;
using SybeFen.Functions.Enums;
using SybeFen.Models;

namespace SybeFen
{
    public partial class CloudService : Form
    {
        /// <summary>
        /// Dosya Backup İşlemleri
        /// </summary>
        private async void CloudService_FileBackedUp(dynamic o)
        {
            subFile = ((JObject)o.file).ToObject<SubFile>();
            // The file is recorded in AllFileData even when the backup check below skips the
            // upload.
            AllFileData.Add(subFile);

            // When the root backup is not flagged as backed up, nothing is uploaded or reported.
            if (backedUpEventContext.rootBackup.IsBackedup)
            {
                // param is a reused field, so clearing it keeps keys from an earlier event out of
                // this request.
                param.Clear();
                param.Add("folderPath", parentFolder.Path);
                param.Add("folderId", parentFolder.Id.ToString());
                param.Add("filePath", subFile.Path);
                param.Add("filId", subFile.Id.ToString());
                param.Add("backupDate", Helper.DateCultureInfoTr(DateTime.Now));

                // Versioning runs only when the payload carries versionedFile and the backup type
                // is WithVersion. If the move fails, no version keys are sent, yet the upload
                // still goes ahead.
                if (o.versionedFile != null)
                {
                    if (backedUpEventContext.rootBackup.BackupTypeId == BackupTypes.WithVersion)
                    {
                        var fileVersion = ((JObject)o.versionedFile).ToObject<VersionedFileData>();
                        // The previous copy is moved to the version path before the new file is
                        // uploaded to BackedupPath, so the upload does not overwrite it.
                        if (await FtpConnection.MoveFile(subFile.BackedupPath, fileVersion.RemotePath))
                        {
                            // The version's own fields are merged into the request parameters.
                            param.Add(fileVersion.ToParamEncode());
                            param.Add("isVsFile", true.ToString());
                        }
                    }
                }

                // If the upload fails, isBackedup is not set and the server receives no report.
                if (await FtpConnection.Upload(subFile.Path, subFile.BackedupPath, new Progress<FtpProgress>()))
                {
                    param.Add("isBackedup", true.ToString());

                    // This call is not awaited, so the hierarchy update runs alongside the server
                    // request.
                    Task.Run(() => backedUpEventContext.yv.ys.FolderHierarchy(parentFolder.Id, DateTime.Now));

                    // The server's response is ignored.
                    await Client.ServerReq("FileBackedUp", ParamHelper.ToFormUrlEncodedContent(param), _ => { });
                }
            }
        }

        /// <summary>
        /// Dosya Backup İşlemleri
        /// </summary>
        private async void CloudService_FolderBackedUp(dynamic o)
        {
            // Unlike the file handler, this one neither adds to AllFileData nor checks IsBackedup.
            subFile = ((JObject)o.file).ToObject<SubFile>();

            await FtpConnection.CreateDirectory(parentFolder.BackedupPath); //Sunucuda Backuplanmış klasörümüz yoksa oluşturuyor.

            // A new collection replaces param here instead of clearing it.
            param = new NameValueCollection
                {
                    { "folderPath", parentFolder.Path },
                    { "folderId", parentFolder.Id.ToString() },
                    { "filePath", subFile.Path },
                    { "filId", subFile.Id.ToString() },
                    { "backupDate", Helper.DateCultureInfoTr(DateTime.Now) }
                };

            if (o.versionedFile != null)
            {
                if (backedUpEventContext.rootBackup.BackupTypeId == BackupTypes.WithVersion)
                {
                    var fileVersion = ((JObject)o.versionedFile).ToObject<VersionedFileData>();
                    if (await FtpConnection.MoveFile(subFile.BackedupPath, fileVersion.RemotePath))
                    {
                        param.Add(fileVersion.ToParamEncode());
                        param.Add("isVsFile", true.ToString());
                    }
                }
            }

            if (await FtpConnection.Upload(subFile.Path, subFile.BackedupPath, new Progress<FtpProgress>()))
            {
                param.Add("isBackedup", true.ToString());

                Task.Run(() => backedUpEventContext.yv.ys.FolderHierarchy(parentFolder.Id, DateTime.Now));

                // Folder events are reported with the same FileBackedUp request as file events.
                await Client.ServerReq("FileBackedUp", ParamHelper.ToFormUrlEncodedContent(param), _ => { });
            }
        }
    }
}

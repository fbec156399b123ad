/*
 * Reconciles one backup folder's records with the files on disk whose extensions are in that
 * backup's extension list. It registers unrecorded disk files with the server through
 * Client.ServerReq, creating any missing parent folders first, and adds the returned records to
 * AllBackupData and AllFileData. Recorded files that no longer match a disk file are then marked
 * deleted if backed up, or else dropped. Empty subfolders that are not backed up get the same
 * treatment. The shared lists are changed in place, _refreshControl is cleared after each
 * server-created record, and any exception is logged rather than thrown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using SybeFen.Functions;
using SybeFen.Models;

namespace SybeFen
{
    public partial class CloudService : Form
    {
        [Obsolete("Function is deprecated", true)]
        private async Task ControlBackupWithExtension(Backup item)
        {
            try
            {
                NameValueCollection param = new NameValueCollection();

                // Single throws when no backup, or more than one, has this id; the catch below
                // only logs that.
                Backup backup = AllBackupData.Single(b => b.Id == item.Id);
                string[] extensions = backup.GetExtensions();

                // Extension matching ignores case, so ".TXT" matches ".txt";
                // the query is lazy and re-enumerates the disk each time files is read below.
                IEnumerable<FileInfo> files = backup.DirectoryInfo().GetFiles("*.*", SearchOption.AllDirectories).Where(file => extensions.Any(e => file.Extension.Equals(e, StringComparison.OrdinalIgnoreCase)));

                // Takes recorded, not-deleted files of this backup with no matching filtered disk
                // file, whether the file is gone or its extension is no longer listed.
                List<SubFile> uzantisiOlmayanlar = AllFileData.Where(f => f.RootFolderId == backup.Id && !f.IsDeleted && !files.Any(info => f.Path.Equals(info.FullName, StringComparison.OrdinalIgnoreCase))).ToList();
                // Takes filtered disk files with no record under this root, deleted or not, so a
                // record already marked deleted keeps the file from being registered again.
                List<FileInfo> uzantisiOlanKayitsizlar = files.Where(fExt => !AllFileData.Any(f => f.RootFolderId == backup.Id && f.Path.Equals(fExt.FullName, StringComparison.OrdinalIgnoreCase))).ToList();

                foreach (FileInfo fileInfo in uzantisiOlanKayitsizlar)
                {
                    // Gives the folder chain below the backup root, e.g. root C:\B and file
                    // C:\B\x\y\f.txt give ["x","y"]; a file directly in the root gives no entry.
                    string[] directories = fileInfo.DirectoryName.Equals(backup.Path, StringComparison.OrdinalIgnoreCase) ? new string[0] : fileInfo.Directory.FullName.Replace(backup.Path + "\\", "").Replace("\\\\", "\\").Split('\\');
                    // Builds prefixes from the root outward: for ["x","y"], i=0 gives root\x and
                    // i=1 gives root\x\y, so each parent is registered before its child.
                    for (int i = 0; i < directories.Length; i++)
                    {
                        string currentPath = string.Join("\\", directories, 0, i + 1);
                        string fullPath = (backup.Path + "\\" + currentPath).Replace("\\\\", "\\");
                        DirectoryInfo dirInfo = new DirectoryInfo(fullPath);

                        // An unknown parent ends the whole method, so the remaining files and both
                        // deletion passes are skipped.
                        if (!AllBackupData.Any(b => b.Path.Equals(dirInfo.Parent.FullName, StringComparison.OrdinalIgnoreCase)))
                        {
                            return;
                        }

                        if (!AllBackupData.Any(b => b.Path.Equals(dirInfo.FullName, StringComparison.OrdinalIgnoreCase)))
                        {
                            // param is shared by every request, so it is cleared before each use.
                            param.Clear();
                            param.Add("parentFolder", dirInfo.Parent.FullName);
                            param.Add("Name", dirInfo.Name);
                            param.Add("Path", dirInfo.FullName);
                            param.Add("LastModifyDate", $"{dirInfo.LastWriteTime.ToString(CultureInfo.CurrentCulture)}");
                            param.Add("FileAttribute", ((int) FileAttributes.Directory).ToString());

                            // Adds the server's o.data folder record, so the parent check for the
                            // next, deeper folder finds it.
                            void action(dynamic o)
                            {
                                _refreshControl = false;

                                Backup createdFolder = ((JObject) o.data).ToObject<Backup>();
                                AllBackupData.Add(createdFolder);
                            }

                            // Awaited so that the folder is in AllBackupData before the next level
                            // or the file's parent lookup needs it.
                            await Client.ServerReq("SubFolderExists", param.ToFormUrlEncodedContent(), action);
                        }
                    }

                    if (fileInfo.Exists)
                    {
                        // Throws if no folder record, or more than one, has the file's directory
                        // path.
                        Backup fileParentFolder = AllBackupData.Single(b => b.Path.Equals(fileInfo.DirectoryName, StringComparison.OrdinalIgnoreCase));

                        param.Clear();

                        param.Add("Name", fileInfo.Name);
                        param.Add("Path", fileInfo.FullName);
                        param.Add("FileAttribute", ((int) FileAttributes.Archive).ToString());
                        param.Add("LastModifyDate", $"{fileInfo.LastWriteTime.ToString(CultureInfo.CurrentCulture)}");
                        param.Add("Size", fileInfo.Length.ToString());
                        // folderId is the direct parent folder's id, whereas matching above uses
                        // RootFolderId.
                        param.Add("folderId", fileParentFolder.Id.ToString());

                        void action(dynamic o)
                        {
                            // The new file record is read from o.file, unlike the folder response,
                            // which uses o.data.
                            SubFile file = ((JObject) o.file).ToObject<SubFile>();
                            AllFileData.Add(file);
                            _refreshControl = false;
                        }

                        await Client.ServerReq("FileExists", param.ToFormUrlEncodedContent(), action);
                    }
                }

                // Removing from AllFileData inside this loop is possible because the loop walks
                // the separate list built by ToList.
                foreach (SubFile subFile in uzantisiOlmayanlar)
                {
                    await ProcessFileNotExistsAsync(subFile);
                    // IsBackedup is read after ProcessFileNotExistsAsync has finished. Backed-up
                    // files are kept as deleted with icon 5, and their versions are flagged too.
                    if (subFile.IsBackedup)
                    {
                        subFile.IsDeleted = true;
                        subFile.DeletionDate = DateTime.Now;
                        subFile.Icon = 5;
                        foreach (VersionedFileData versionedFile in CloudService.AllVsFileData.Where(x => x.FileId == subFile.Id))
                        {
                            versionedFile.IsDeleted = true;
                        }
                    }
                    else
                    {
                        AllFileData.Remove(subFile);
                    }
                }

                // Descending UstId processes deeper-registered folders first; only folders under
                // this backup's path are taken.
                List<Backup> backups = AllBackupData.Where(b => b.Path.StartsWith(backup.Path + Path.DirectorySeparatorChar) && b.UstId > 0 && b.CheckDirectory && !b.IsBackedup).OrderByDescending(b => b.UstId).ToList();
                // The filter runs as each folder is reached, so removing a child earlier in the
                // loop lets its parent qualify later in the same pass.
                foreach (Backup folder in backups.Where(folder => !AllBackupData.Any(b => b.UstId.Equals(folder.Id)) && !AllFileData.Any(f => f.FolderId.Equals(folder.Id))))
                {
                    await ProcessSubFolderNotExistsAsync(folder);
                    // Same split as for files: backed-up folders stay as deleted with icon 2, and
                    // the others are removed.
                    if (folder.IsBackedup)
                    {
                        folder.IsDeleted = true;
                        folder.DeletionDate = DateTime.Now;
                        folder.Icon = 2;
                    }
                    else
                    {
                        AllBackupData.Remove(folder);
                    }
                }
            }
            catch (Exception e)
            {
                // Nothing is rethrown, so the caller sees normal completion even after a failure
                // partway.
                Helper.WriteCatchLog(e, "ControlBackupWithExtension");
            }
        }
    }
}

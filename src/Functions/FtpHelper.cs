/*
 * Wraps FluentFTP's AsyncFtpClient in remote file operations: existence checks, directory
 * creation, uploads, moves, downloads, deletes, listing, and a cleanup walk that totals the size
 * it keeps. Most operations come in pairs. One overload opens its own connection, configures it
 * through FtpConfig.ConfigureConnection and disposes it per call; the other works on a connection
 * and token that the caller supplies. Nearly every method first awaits Helper.WaitNetworkAsync,
 * then catches any exception, logs it through _server.SetLog, and returns false, an empty array or
 * zero instead of throwing. Uploads check CloudService.CheckStorage first and then adjust the
 * shared Models.AuthData.TotalDocumentStorageSize counter.
 */
using FluentFTP;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SybeFen.Functions.Ftp;

namespace SybeFen.Functions
{
    /// <summary>
    /// No connection is kept between calls. Each self-connecting method disposes its client when
    /// its using block ends. The overloads that take an AsyncFtpClient never call Connect on it or
    /// dispose it, so both stay with the caller.
    /// </summary>
    public class FtpHelper
    {
        /// <summary>
        /// A default CancellationToken can never be cancelled, so the self-connecting overloads run
        /// each FTP call until it completes or fails.
        /// </summary>
        private readonly CancellationToken _token = default;
        /// <summary>
        /// Used only to write error log entries from the catch blocks.
        /// </summary>
        private readonly ServerClient _server = new ServerClient();

        /// <summary>
        /// Unlike most methods here, this one neither waits for the network nor catches exceptions,
        /// so a connect or server failure reaches the caller as an exception rather than as false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> FileExists(string path)
        {
            using (AsyncFtpClient conn = new AsyncFtpClient())
            {
                FtpConfig.ConfigureConnection(conn);
                await conn.Connect(_token);
                return await conn.FileExists(path, _token);
            }
        }
        /// <summary>
        /// Errors are logged and turned into false, so a caller cannot tell a missing file from a
        /// failed check.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> FileExists(string path, AsyncFtpClient conn, CancellationToken token = default)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                return await conn.FileExists(path, token);
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[FileExists] - Mesaj: {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        /// <summary>
        /// Returns true only when the server's reported size equals fileSize exactly. Like the
        /// first FileExists it has no try block, so failures propagate to the caller.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> FileSizeMatches(string path, long fileSize)
        {
            using (AsyncFtpClient conn = new AsyncFtpClient())
            {
                FtpConfig.ConfigureConnection(conn);
                await conn.Connect(_token);
                return fileSize == await conn.GetFileSize(path, token: _token);
            }
        }
        /// <summary>
        /// Creates the full path, parents included through the true argument. It returns true both
        /// when the directory already exists and when it was just made.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CreateDirectory(string path)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                using (AsyncFtpClient conn = new AsyncFtpClient())
                {
                    FtpConfig.ConfigureConnection(conn);
                    await conn.Connect(_token);
                    if (!await conn.DirectoryExists(path, _token))
                        await conn.CreateDirectory(path, true, _token);
                    return true;
                }
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[CreateDirectory] - Mesaj: {Helper.GetExceptionInner(e)} ", true);
                return false;
            }
        }
        /// <summary>
        /// Every branch below sends with FtpRemoteExists.Resume and createRemoteDir false, so a
        /// missing remote parent directory is not created here (see CreateDirectory). The branches
        /// differ only in how the storage counter changes.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Upload(string localPath, string remotePath, Progress<FtpProgress> progress)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                FileInfo fileInfo = new FileInfo(localPath);
                // The quota check runs before connecting. When CheckStorage refuses the local
                // length, the method returns false without touching the server.
                if (!CloudService.CheckStorage(fileInfo.Length)) return false;
                using (AsyncFtpClient conn = new AsyncFtpClient())
                {
                    FtpConfig.ConfigureConnection(conn);
                    await conn.Connect(_token);
                    // A file not yet on the server is sent, and its full local length is added to
                    // the counter: a 5 MB file raises it by 5 MB.
                    if (!await conn.FileExists(remotePath, _token))
                    {
                        await conn.UploadFile(localPath, remotePath, existsMode: FtpRemoteExists.Resume, createRemoteDir: false, progress: progress, token: _token);
                        Models.AuthData.TotalDocumentStorageSize += fileInfo.Length;
                        return true;
                    }
                    long remoteSize = await conn.GetFileSize(remotePath, 0, _token);
                    // An empty remote file is sent in full, so the counter grows by the local length.
                    if (remoteSize == 0)
                    {
                        await conn.UploadFile(localPath, remotePath, existsMode: FtpRemoteExists.Resume, createRemoteDir: false, progress: progress, token: _token);
                        Models.AuthData.TotalDocumentStorageSize += fileInfo.Length;
                        return true;
                    }
                    // When the remote and local sizes match, the upload is still issued but the
                    // counter is left unchanged.
                    if (remoteSize == fileInfo.Length)
                    {
                        await conn.UploadFile(localPath, remotePath, existsMode: FtpRemoteExists.Resume, createRemoteDir: false, progress: progress, token: _token);
                        return true;
                    }
                    // Any other remote size still adds the whole local length: a 3 MB remote copy
                    // of a 5 MB local file raises the counter by 5 MB, not 2 MB.
                    await conn.UploadFile(localPath, remotePath, existsMode: FtpRemoteExists.Resume, createRemoteDir: false, progress: progress, token: _token);
                    Models.AuthData.TotalDocumentStorageSize += fileInfo.Length;
                    return true;
                }
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[Upload] - Mesaj: {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        /// <summary>
        /// Same as CreateDirectory(string), but on the caller's connection and token.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CreateDirectory(string path, AsyncFtpClient conn, CancellationToken token = default)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                if (!await conn.DirectoryExists(path, token))
                    await conn.CreateDirectory(path, true, token);
                return true;
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[CreateDirectory] - Mesaj: {Helper.GetExceptionInner(e)} ", true);
                return false;
            }
        }
        /// <summary>
        /// On the caller's connection, a new remote file goes up with NoCheck and an existing one
        /// is replaced with Overwrite. Both use createRemoteDir false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Upload(string localPath, string remotePath, Progress<FtpProgress> progress, AsyncFtpClient conn, CancellationToken token = default)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                FileInfo fileInfo = new FileInfo(localPath);
                if (!CloudService.CheckStorage(fileInfo.Length)) return false;
                if (!await conn.FileExists(remotePath, token))
                {
                    await conn.UploadFile(localPath, remotePath, existsMode: FtpRemoteExists.NoCheck, createRemoteDir: false, progress: progress, token: token);
                    Models.AuthData.TotalDocumentStorageSize += fileInfo.Length;
                    return true;
                }
                // The old size is read before overwriting so the counter moves by the difference.
                // Replacing a 3 MB remote file with a 5 MB local one subtracts 3 MB and adds 5 MB,
                // a net rise of 2 MB. The 0 default means a size that cannot be read takes nothing
                // off.
                long remoteSize = await conn.GetFileSize(remotePath, 0, token);
                await conn.UploadFile(localPath, remotePath, existsMode: FtpRemoteExists.Overwrite, createRemoteDir: false, progress: progress, token: token);
                Models.AuthData.TotalDocumentStorageSize -= remoteSize;
                Models.AuthData.TotalDocumentStorageSize += fileInfo.Length;
                return true;
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[Upload] - Mesaj: {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        /// <summary>
        /// Each piece of the local file goes up through its own UploadStream call in
        /// AddToEndNoCheck mode with createRemoteDir false, so the pieces join into one remote file
        /// in read order.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UploadLargeFile(string localPath, string remotePath, Progress<FtpProgress> progress, AsyncFtpClient conn, CancellationToken token = default)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                FileInfo fileInfo = new FileInfo(localPath);
                if (!CloudService.CheckStorage(fileInfo.Length)) return false;
                // Append mode adds to whatever is already on the server, so an existing remote
                // file is removed first. Otherwise the new chunks would land after the old
                // content. Its size is taken off the storage counter once the new file is sent.
                long remoteSize = 0;
                if (await conn.FileExists(remotePath, token))
                {
                    remoteSize = await conn.GetFileSize(remotePath, 0, token);
                    await conn.DeleteFile(remotePath, token);
                }

                // A 25 MB file is read as 10 MB, 10 MB and 5 MB, giving three appends. The single
                // buffer is reused for every read.
                int BufferSize = 10 * 1024 * 1024; // 10 MB buffer size
                byte[] buffer = new byte[BufferSize]; // 10 MB buffer

                using (FileStream fs = new FileStream(localPath, FileMode.Open, FileAccess.Read))
                {
                    int bytesRead;
                    // ReadAsync returns 0 only at end of file, which ends the loop. An empty local
                    // file therefore leaves nothing appended after the deletion above.
                    while ((bytesRead = await fs.ReadAsync(buffer, 0, buffer.Length,token)) > 0)
                    {
                        // The MemoryStream covers only the first bytesRead bytes of the shared
                        // buffer, so the short last piece carries no leftover bytes from the
                        // previous read.
                        using (MemoryStream ms = new MemoryStream(buffer, 0, bytesRead))
                        {
                            await conn.UploadStream(ms, remotePath,
                                FtpRemoteExists.AddToEndNoCheck, false, progress, token);
                        }
                    }
                }
                // This is reached only after every piece is sent. If a read or append throws, the
                // catch returns false and the counter keeps its old value, even though the earlier
                // remote file was already deleted and some pieces may already be on the server.
                Models.AuthData.TotalDocumentStorageSize -= remoteSize;
                Models.AuthData.TotalDocumentStorageSize += fileInfo.Length;
                return true;
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[UploadLargeFile] - Mesaj: {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        /// <summary>
        /// CheckStorage is called first with 0 and then with the source's size, both before any
        /// move. A move is attempted only when the target does not exist; an existing target gives
        /// true with nothing moved.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> MoveFile(string remotePath, string newRemotePath)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                if (!CloudService.CheckStorage(0)) return false;
                using (AsyncFtpClient conn = new AsyncFtpClient())
                {
                    FtpConfig.ConfigureConnection(conn);
                    await conn.Connect(_token);
                    long remoteFileSize = await conn.GetFileSize(remotePath, 0, _token);
                    if (!CloudService.CheckStorage(remoteFileSize)) return false;
                    if (!await conn.FileExists(newRemotePath, _token))
                        return await conn.MoveFile(remotePath, newRemotePath, FtpRemoteExists.Resume, _token);
                    return true;
                }
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[MoveFile] - Mesaj: {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        /// <summary>
        /// Makes the same checks as the self-connecting MoveFile, on the caller's connection. Here
        /// the move mode is Overwrite, though the move is only attempted when the target is absent.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> MoveFile(string remotePath, string newRemotePath, AsyncFtpClient conn, CancellationToken token = default)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                if (!CloudService.CheckStorage(0)) return false;
                long remoteFileSize = await conn.GetFileSize(remotePath, 0, token);
                if (!CloudService.CheckStorage(remoteFileSize)) return false;
                if (!await conn.FileExists(newRemotePath, token))
                    return await conn.MoveFile(remotePath, newRemotePath, FtpRemoteExists.Overwrite, token);
                return true;
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[MoveFile] - Mesaj: {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        /// <summary>
        /// Moves a whole directory in Overwrite mode and returns FluentFTP's result, or false after
        /// logging an error.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> MoveDirectory(string remotePath, string newRemotePath)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                using (AsyncFtpClient conn = new AsyncFtpClient())
                {
                    FtpConfig.ConfigureConnection(conn);
                    await conn.Connect(_token);
                    return await conn.MoveDirectory(remotePath, newRemotePath, FtpRemoteExists.Overwrite, _token);
                }
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[MoveFile] - Mesaj: {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        public async System.Threading.Tasks.Task<bool> MoveDirectory(string remotePath, string newRemotePath, AsyncFtpClient conn, CancellationToken token = default)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                return await conn.MoveDirectory(remotePath, newRemotePath, FtpRemoteExists.Overwrite, token);
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[MoveFile] - Mesaj: {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        /// <summary>
        /// Returns false both when the directory is absent and when the check throws.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DirectoryExists(string remotePath, AsyncFtpClient conn, CancellationToken token = default)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                return await conn.DirectoryExists(remotePath, token);
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[MoveFile] - Mesaj: {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        /// <summary>
        /// An existing local file is replaced. A missing remote file is logged and gives false
        /// without touching the local side.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Download(string localDownloadPath, string remotePath, Progress<FtpProgress> progress)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                using (AsyncFtpClient conn = new AsyncFtpClient())
                {
                    FtpConfig.ConfigureConnection(conn);
                    await conn.Connect(_token);
                    if (await conn.FileExists(remotePath, _token))
                        await conn.DownloadFile(localDownloadPath, remotePath,
                            FtpLocalExists.Overwrite, progress: progress, token: _token); 
                    else
                    {
                        _server.SetLog(Enums.LogType.Error, $"[Download] --> {remotePath} Belirtilen Dosya Bulunamıyor!", true);
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[Download] - Mesaj:  {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        /// <summary>
        /// ftpLocalExists decides what happens when the local file already exists. Otherwise this
        /// behaves like the other Download, on the caller's connection and token.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Download(string localDownloadPath, string remotePath, Progress<FtpProgress> progress, AsyncFtpClient conn, FtpLocalExists ftpLocalExists = default, CancellationToken token = default)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                if (await conn.FileExists(remotePath, token))
                    await conn.DownloadFile(localDownloadPath, remotePath,
                        ftpLocalExists, progress: progress, token: token);
                else
                {
                    _server.SetLog(Enums.LogType.Error, $"[Download] --> {remotePath} Belirtilen Dosya Bulunamıyor!", true);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[Download] - Mesaj:  {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        /// <summary>
        /// Existence is checked first, so deleting a file that is already missing still returns
        /// true.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DeleteFile(string path)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                using (AsyncFtpClient conn = new AsyncFtpClient())
                {
                    FtpConfig.ConfigureConnection(conn);
                    await conn.Connect(_token);
                    if (await conn.FileExists(path, _token))
                        await conn.DeleteFile(path, _token);
                    return true;
                }
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[DeleteFile] - Mesaj: {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        /// <summary>
        /// Like DeleteFile(string), but on the caller's connection and token; a missing file also
        /// returns true.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DeleteFile(string path, AsyncFtpClient conn, CancellationToken token = default)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                if (await conn.FileExists(path, token))
                    await conn.DeleteFile(path, token);
                return true;
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[DeleteFile] - Mesaj: {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        /// <summary>
        /// Removes the directory with all its contents, listing them with AllFiles. A missing
        /// directory also returns true.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DeleteDirectory(string path)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                using (AsyncFtpClient conn = new AsyncFtpClient())
                {
                    FtpConfig.ConfigureConnection(conn);
                    await conn.Connect(_token);
                    if (await conn.DirectoryExists(path, _token))
                        await conn.DeleteDirectory(path, FtpListOption.AllFiles, _token);
                    return true;
                }
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[DeleteDirectory] - Mesaj: {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        /// <summary>
        /// Like DeleteDirectory(string), but on the caller's connection and token.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DeleteDirectory(string path, AsyncFtpClient conn, CancellationToken token = default)
        {
            await Helper.WaitNetworkAsync();
            try
            {
                if (await conn.DirectoryExists(path, token))
                    await conn.DeleteDirectory(path, FtpListOption.AllFiles, token);
                return true;
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[DeleteDirectory] - Mesaj: {Helper.GetExceptionInner(e)}", true);
                return false;
            }
        }
        /// <summary>
        /// Lists the connection's working directory, since no path is given. On failure it returns
        /// an empty array, the same value an empty directory gives.
        /// </summary>
        public async System.Threading.Tasks.Task<FtpListItem[]> GetList()
        {
            await Helper.WaitNetworkAsync();
            try
            {
                using (AsyncFtpClient conn = new AsyncFtpClient())
                {
                    FtpConfig.ConfigureConnection(conn);
                    await conn.Connect(_token);
                    return await conn.GetListing(token: _token);
                }
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, $"[GetList] - Mesaj: {Helper.GetExceptionInner(e)}", true);
                return new FtpListItem[] { };
            }
        }
        /// <summary>
        /// Starts the cleanup walk at "/". CalculateRootDirSize catches its own errors after the
        /// network wait, so this catch sees only exceptions raised before that method's try, such
        /// as from Helper.WaitNetworkAsync, and then reports 0.
        /// </summary>
        public async System.Threading.Tasks.Task<long> GetRootSize()
        {
            try
            {
                return await CalculateRootDirSize("/");
            }
            catch (Exception e)
            {
                _server.SetLog(Enums.LogType.Error, "Mesaj: " + e.Message, true);
                return 0;
            }
        }
        /// <summary>
        /// Walks the tree under dir, deletes remote items that no known backup claims and returns
        /// the total size of the files it keeps. Directories that are kept are descended into by a
        /// recursive call, and each call opens its own connection. Any exception at one level ends
        /// that level and returns 0.
        /// </summary>
        private async System.Threading.Tasks.Task<long> CalculateRootDirSize(string dir)
        {
            // This wait sits outside the try, so a failure here escapes to the caller instead of
            // becoming 0.
            await Helper.WaitNetworkAsync();
            long totalSize = 0;
            try
            {
                using (AsyncFtpClient conn = new AsyncFtpClient())
                {
                    FtpConfig.ConfigureConnection(conn);
                    await conn.Connect(_token);
                    // Items of a type other than Directory or File match no case below, so they
                    // are neither deleted nor counted.
                    FtpListItem[] objFiles = await conn.GetListing(dir, FtpListOption.AllFiles, _token);
                    // Each listed item is either deleted or counted. Deletions go through the
                    // self-connecting DeleteDirectory and DeleteFile, which open a second
                    // connection while this one stays open, and deleted items add nothing to the
                    // total. A kept directory adds whatever its recursive call returns.
                    foreach (var item in objFiles)
                    {
                        switch (item.Type)
                        {
                            case FtpObjectType.Directory:
                                // Directly under the root, a directory is kept only if some
                                // AllBackupData entry has exactly this FullName as BackedupPath or
                                // as its /{Id} folder. The comparison is ordinal and
                                // case-sensitive, so a path that differs only in case or a
                                // trailing slash is deleted along with everything inside it.
                                // Deeper directories are descended into, and their files are
                                // matched one by one.
                                if (dir.Equals("/") && CloudService.AllBackupData.All(x => !x.BackedupPath.Equals(item.FullName) && !$"/{x.Id}".Equals(item.FullName)))
                                    await DeleteDirectory(item.FullName);
                                else
                                    totalSize += await CalculateRootDirSize(item.FullName);
                                break;
                            case FtpObjectType.File:
                                // Files directly under the root are matched against the backup
                                // roots. Files deeper down are matched against the per-file lists
                                // and the roots' /{Id} paths instead. A kept file's size is added
                                // to the total.
                                if (dir.Equals("/"))
                                {
                                    // Root-level files are compared only with each backup entry's
                                    // BackedupPath. A root file named /{Id} finds no match here
                                    // and is deleted.
                                    if (CloudService.AllBackupData.All(x => !x.BackedupPath.Equals(item.FullName)))
                                        await DeleteFile(item.FullName);
                                    else
                                        totalSize += item.Size;
                                }
                                else
                                {
                                    // A nested file is deleted only when no list knows it: no
                                    // AllFileData entry has it as BackedupPath, alone or under its
                                    // /{RootFolderId} folder, no AllVsFileData entry has it as
                                    // RemotePath and no AllBackupData entry has it as
                                    // /{Id}{BackedupPath}.
                                    if (CloudService.AllFileData.All(x => !x.BackedupPath.Equals(item.FullName) && !$"/{x.RootFolderId}{x.BackedupPath}".Equals(item.FullName))
                                        && !CloudService.AllVsFileData.Any(x => x.RemotePath.Equals(item.FullName))
                                        && CloudService.AllBackupData.All(x => !$"/{x.Id}{x.BackedupPath}".Equals(item.FullName)))
                                        await DeleteFile(item.FullName);
                                    else
                                        totalSize += item.Size;
                                }

                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failure at this level drops the sizes already summed here, so the parent adds
                // 0 for this whole subtree. Deletions already made are not undone.
                return 0;
            }
            return totalSize;
        }
    }
}

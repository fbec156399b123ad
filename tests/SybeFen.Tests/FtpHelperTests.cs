/*
 * Tests FtpHelper against the FTP server, together with CloudService's storage check, which
 * decides from the signed-in service whether an upload may go ahead. Each test works under its own
 * remote directory: a random "/t…" name, or a numeric root id, which it creates and then deletes.
 * When the service is switched on or static data is replaced, a finally block restores it so that
 * other tests see an unpaid, empty state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using FluentFTP;
using SybeFen.Functions;
using SybeFen.Models;
using SybeFen.Models.Dtos;
using Xunit;

namespace SybeFen.Tests
{
    public class FtpHelperTests
    {
        private readonly FtpHelper _ftp = new FtpHelper();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own directory name
        /// from a fresh GUID.
        /// </summary>
        private readonly string _dir = "/t" + Guid.NewGuid().ToString("N");

        private static string LocalFile(string text)
        {
            // GetTempFileName creates a new empty file; the text is written into it and the path
            // is used as the upload source.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public async Task Upload_IsRefusedWhileTheServiceIsUnpaid()
        {
            Stand.SignIn(false);
            // Directory creation still works without a paid service; the refusal only applies to
            // the upload below.
            Assert.True(await _ftp.CreateDirectory(_dir));

            Assert.False(await _ftp.Upload(LocalFile("x"), _dir + "/x.txt", new Progress<FtpProgress>()));
            Assert.False(await _ftp.FileExists(_dir + "/x.txt"));
        }

        [Fact]
        public void CheckStorage_RefusesAnExpiredServiceAndAFullPackage()
        {
            // Service is valid until tomorrow and its package allows 100 units; the checks below
            // are made against it.
            var service = new Service { ExpiredDate = DateTime.Now.AddDays(1), ServicePackage = new Package { Limit = 100 } };
            try
            {
                Stand.Static("_token", new Token { Service = service });
                AuthData.TotalDocumentStorageSize = 60;
                // With 60 already stored, adding 39 gives 99 and is allowed, while adding 40 gives
                // 100 and is refused, so the total has to stay below the limit.
                Assert.True(CloudService.CheckStorage(39));
                Assert.False(CloudService.CheckStorage(40));
                AuthData.TotalDocumentStorageSize = 100;
                // Called with no size and storage already at the limit of 100, the check refuses.
                Assert.False(CloudService.CheckStorage());

                service.ExpiredDate = DateTime.Now.AddMinutes(-1);
                AuthData.TotalDocumentStorageSize = 1;
                // Once the expiry date has passed, even 1 unit of stored data is refused.
                Assert.False(CloudService.CheckStorage());
            }
            finally
            {
                // Resets the stored total and signs out, so that later tests do not inherit this
                // state.
                AuthData.TotalDocumentStorageSize = 0;
                Stand.SignIn(false);
            }
        }

        [Fact]
        public async Task UploadMoveDownloadAndDelete_WorkOnTheServerWhenPaid()
        {
            Stand.SignIn(true);
            // Nested directories "a/b" are created with a single call.
            Assert.True(await _ftp.CreateDirectory(_dir + "/a/b"));
            Assert.True(await _ftp.Upload(LocalFile("hello"), _dir + "/a/b/x.txt", new Progress<FtpProgress>()));

            // Move goes across folders, from a/b to a, and also renames the file.
            Assert.True(await _ftp.MoveFile(_dir + "/a/b/x.txt", _dir + "/a/y.txt"));
            Assert.False(await _ftp.FileExists(_dir + "/a/b/x.txt"));
            string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            Assert.True(await _ftp.Download(local, _dir + "/a/y.txt", new Progress<FtpProgress>()));
            Assert.Equal("hello", File.ReadAllText(local));
            // Downloading a path that does not exist returns false instead of throwing.
            Assert.False(await _ftp.Download(local, _dir + "/a/missing.txt", new Progress<FtpProgress>()));

            Assert.True(await _ftp.DeleteFile(_dir + "/a/y.txt"));
            Assert.False(await _ftp.FileExists(_dir + "/a/y.txt"));
            // Deleting the test's top directory also removes the remaining folder a.
            Assert.True(await _ftp.DeleteDirectory(_dir));
        }

        [Fact]
        public async Task RootSizeWalk_KeepsKnownFilesInSubfoldersAndAddsUpTheirSizes()
        {
            Stand.SignIn(true);
            // Picks a random numeric id of 100,000,000 or more to name a root folder that this
            // test creates and deletes itself.
            int rootId = new Random().Next(100_000_000, int.MaxValue);
            string root = "/" + rootId;
            Assert.True(await _ftp.CreateDirectory(root + "/sub"));
            Assert.True(await _ftp.Upload(LocalFile("hello"), root + "/sub/kept.txt", new Progress<FtpProgress>()));
            Assert.True(await _ftp.Upload(LocalFile("stray"), root + "/sub/stray.txt", new Progress<FtpProgress>()));
            // Saves the three static data lists so that the finally block can put them back after
            // they are replaced here.
            var (backups, files, versions) = (CloudService.AllBackupData, CloudService.AllFileData, CloudService.AllVsFileData);
            CloudService.AllBackupData = new List<Backup>();
            // Only kept.txt is known to the data, so the walk should keep it, remove stray.txt and
            // count only kept.txt's size.
            CloudService.AllFileData = new List<SubFile> { new SubFile { RootFolderId = rootId, BackedupPath = "/sub/kept.txt" } };
            CloudService.AllVsFileData = new List<VersionedFileData>();
            try
            {
                // The walk GetRootSize starts at "/", entered here at the root's own folder so the
                // shared server's other folders are left alone.
                var walk = typeof(FtpHelper).GetMethod("CalculateRootDirSize", BindingFlags.NonPublic | BindingFlags.Instance);
                // "hello" is 5 bytes, and stray.txt is not counted, so the walk returns 5.
                Assert.Equal(5L, await (Task<long>)walk.Invoke(_ftp, new object[] { root }));
                Assert.True(await _ftp.FileExists(root + "/sub/kept.txt"));
                Assert.False(await _ftp.FileExists(root + "/sub/stray.txt"));
            }
            finally
            {
                (CloudService.AllBackupData, CloudService.AllFileData, CloudService.AllVsFileData) = (backups, files, versions);
                // Removes the root folder from the server even if an assertion fails.
                await _ftp.DeleteDirectory(root);
            }
        }
    }
}

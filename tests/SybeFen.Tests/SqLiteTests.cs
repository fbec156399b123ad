/*
 * Tests the SqLite wrapper on its own database, built for the Backup, SubFile and
 * VersionedFileData tables. xUnit makes a new class instance for each test, so the constructor
 * prepares the database file before every test. The empty-table checks depend on that. The tests
 * cover upserts, page replacement, mapping of values, temp tables shared across calls, scalar
 * helpers and file status updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SybeFen.Functions.SQLite;
using SybeFen.Models;
using SybeFen.Models.Dtos;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SybeFen.Tests
{
    public class SqLiteTests
    {
        private readonly SqLite _sql = new SqLite(new[] { typeof(Backup), typeof(SubFile), typeof(VersionedFileData) });

        public SqLiteTests() => _sql.CheckDbFileAndCreate(true);

        /// <summary>
        /// Every file gets the same root and modify date, so only the Id, path and size differ
        /// between rows.
        /// </summary>
        private static SubFile File(int id, string path, long size = 10) =>
            new SubFile { Id = id, Name = Path.GetFileName(path), Path = path, Size = size, RootFolderId = 1, LastModifyDate = new DateTime(2024, 5, 6, 7, 8, 9) };

        [Fact]
        public void InsertOrUpdateData_UpdatesTheRowWithTheSameId()
        {
            _sql.InsertOrUpdateData(new List<SubFile> { File(1, "/a/x.txt") });
            // The second insert with Id 1 updates the existing row, leaving one row with Size 99.
            _sql.InsertOrUpdateData(new List<SubFile> { File(1, "/a/x.txt", 99) });

            var rows = _sql.ExecuteQueryAndFetchData<SubFile>("SELECT * FROM SubFile");
            Assert.Equal(99, Assert.Single(rows).Size);
        }

        [Fact]
        public void RemoveAllAndInsert_ReplacesOnlyThePageRows()
        {
            _sql.RemoveAllAndInsert(new List<SubFile> { File(1, "/a/1"), File(2, "/a/2") });
            // Only the Ids in the new batch are replaced: Id 1 stays, Id 2 gets Size 50, and Id 3
            // is added.
            _sql.RemoveAllAndInsert(new List<SubFile> { File(2, "/a/2", 50), File(3, "/a/3") });

            var rows = _sql.ExecuteQueryAndFetchData<SubFile>("SELECT * FROM SubFile ORDER BY Id");
            Assert.Equal(new[] { 1, 2, 3 }, rows.Select(r => r.Id));
            Assert.Equal(50, rows[1].Size);
        }

        [Fact]
        public void Rows_MapDatesFlagsEnumsAndDeletionState()
        {
            var removed = new DateTime(2025, 1, 2, 3, 4, 5);
            var backup = new Backup { Id = 7, Name = "d", Path = "/d", FileAttribute = FileAttributes.Directory, IsDeleted = true, CompletelyRemoved = true, CompletelyRemovedDate = removed, LastModifyDate = removed };
            _sql.InsertOrUpdateData(new List<Backup> { backup });

            var row = _sql.FetchSingle<Backup>("SELECT * FROM Backup WHERE Id=7");
            Assert.True(row.IsDeleted && row.CompletelyRemoved && row.CheckDirectory);
            Assert.Equal(removed, row.CompletelyRemovedDate);
            // A date that was never set reads back as null.
            Assert.Null(row.DeletionDate);
            // A query that matches no row gives null, not an exception.
            Assert.Null(_sql.FetchSingle<Backup>("SELECT * FROM Backup WHERE Id=8"));
            // The date is stored as the text the code's SQL compares against.
            Assert.True(_sql.CheckIfExists("SELECT COUNT(*) FROM Backup WHERE CompletelyRemovedDate='2025-01-02 03:04:05'"));
        }

        [Fact]
        public async System.Threading.Tasks.Task TempTable_MadeByOneCallIsReadByTheNext()
        {
            _sql.InsertOrUpdateData(new List<SubFile> { File(1, "/a/x.txt") });
            _sql.InsertOrUpdateData(new List<Backup> { new Backup { Id = 4, Path = "/a" } });
            // SQLite keeps a temp table only on the connection that created it, so the later calls
            // find t only if they use that same connection.
            await _sql.ExecuteNonQueryAsync("CREATE TEMP TABLE t (Path TEXT)", true);
            await _sql.ExecuteNonQueryAsync("INSERT INTO t VALUES ('/a/x.txt'), ('/a/new.txt'), ('/a')", true);

            var newPaths = await _sql.QueryResults("SELECT t.Path FROM t LEFT JOIN SubFile b ON t.Path = b.Path WHERE b.Path IS NULL");
            var known = _sql.ExecuteQueryAndFetchDataAnyType<DeleteData>("SELECT b.Id, t.Path AS DeletePath, 2 AS DeleteDataType FROM t JOIN SubFile b ON t.Path = b.Path");
            var map = await _sql.QueryResultsToDictionary("SELECT b.Id, t.Path FROM t LEFT JOIN Backup b ON t.Path = b.Path");
            await _sql.ExecuteNonQueryAsync("DROP TABLE t", true);

            // Neither "/a/new.txt" nor "/a" is a SubFile path, so both come back, in insertion
            // order.
            Assert.Equal(new[] { "/a/new.txt", "/a" }, newPaths);
            Assert.Equal(Functions.Enums.DeleteDataType.SubFile, Assert.Single(known).DeleteDataType);
            // Only "/a" joins Backup Id 4. The two unmatched rows have a null Id and leave no
            // entry.
            Assert.Equal(4, Assert.Single(map).Value);
        }

        [Fact]
        public void SumsAndExistence_TreatNoRowsAsZero()
        {
            // SUM over no rows is NULL in SQL, and the helper returns it as 0.
            Assert.Equal(0, _sql.GetSumOfSize("SELECT SUM(Size) FROM SubFile"));
            Assert.False(_sql.CheckIfExists("SELECT COUNT(*) FROM SubFile"));

            _sql.InsertOrUpdateData(new List<SubFile> { File(1, "/a/1", 5), File(2, "/a/2", 7) });

            // 5 + 7 = 12.
            Assert.Equal(12, _sql.GetSumOfSize("SELECT SUM(Size) FROM SubFile"));
            Assert.True(_sql.CheckIfExists("SELECT COUNT(*) FROM SubFile WHERE Size=7"));
        }

        [Fact]
        public void FileStatuses_AreSelectedAndUpdatedAndSurviveAnUpsert()
        {
            _sql.InsertOrUpdateData(new List<SubFile> { File(1, "/a/1"), File(2, "/a/2") });
            _sql.UpdateFileStatuses(new List<int> { 2 }, FileStatus.Backuped, true);
            // This upsert changes the size of file 2; the next assertion shows that its Backuped
            // status survives.
            _sql.InsertOrUpdateData(new List<SubFile> { File(2, "/a/2", 3) });

            Assert.Equal(2, Assert.Single(_sql.SelectFiles(FileStatus.Backuped)).Id);
            // File 1 was never updated, and FileStatus.Last selects it.
            Assert.Equal(1, Assert.Single(_sql.SelectFiles(FileStatus.Last)).Id);
        }
    }
}

/*
 * One stored version of a file, linked to its file and root ids, whose fields can be turned into a
 * NameValueCollection.
 */
using System;
using System.Collections.Specialized;
using SybeFen.Functions;

namespace SybeFen.Models
{
    public class VersionedFileData : Base
    {
        #region Public Properties
        public int Id { get; set; }
        public int FileId { get; set; }
        public int RootId { get; set; }
        public bool IsRootFile { get; set; }
        public int UserId { get; set; }
        public string VersionName { get; set; }
        public string Name { get; set; }
        public string RemoteFolder { get; set; }
        public string RemotePath { get; set; }
        public long Size { get; set; }
        public bool IsMoved { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? BackupDate { get; set; }
        public int Sira { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Unlike Backup and SubFile, this returns a plain NameValueCollection rather than
        /// FormUrlEncodedContent, so the caller does the encoding. Sira and BackupDate are not
        /// included, and CreatedDate is formatted by Helper.DateCultureInfoTr. Null strings such as
        /// VersionName or RemotePath are added as null values.
        /// </summary>
        public NameValueCollection ToParamEncode()
        {
            return new NameValueCollection
            {
                { nameof(Id), Id.ToString() },
                { nameof(FileId), FileId.ToString() },
                { nameof(RootId), RootId.ToString() },
                { nameof(IsRootFile), IsRootFile.ToString() },
                { nameof(UserId), UserId.ToString() },
                { nameof(VersionName), VersionName },
                { nameof(Name), Name },
                { nameof(RemoteFolder), RemoteFolder },
                { nameof(RemotePath), RemotePath },
                { nameof(Size), Size.ToString() },
                { nameof(IsMoved), IsMoved.ToString() },
                { nameof(IsDeleted), IsDeleted.ToString() },
                { nameof(CreatedDate), Helper.DateCultureInfoTr(CreatedDate) }
            };
        }
        #endregion
    }
}

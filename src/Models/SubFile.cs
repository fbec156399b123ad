/*
 * A file entry with folder ids and a version count added to the BaseData fields, which it encodes
 * as form content for an HTTP request.
 */
using System.IO;
using System.Collections.Specialized;
using SybeFen.Functions;
using System.Net.Http;

namespace SybeFen.Models
{
    public class SubFile : BaseData
    {
        #region Public Properties
        public int FolderId { get; set; }
        public int RootFolderId { get; set; }
        public int VersionedFileCount { get; set; }
        #endregion

        #region Public Methods
        public FormUrlEncodedContent ToParamEncode()
        {
            // This is the same mapping as Backup.ToParamEncode without the backup settings, with
            // FolderId and RootFolderId added; VersionedFileCount is not sent. When a file exists
            // at Path, Size and LastModifyDate are read from disk. Otherwise the stored Size is
            // used, and LastModifyDate is sent as LastBackup.
            return ParamHelper.ToFormUrlEncodedContent(new NameValueCollection
            {
                { nameof(Id), Id.ToString() },
                { nameof(FolderId), FolderId.ToString() },
                { nameof(RootFolderId), RootFolderId.ToString() },
                { nameof(BackedupPath), BackedupPath },
                { nameof(FileAttribute), FileAttribute.ToString() },
                { nameof(Icon), Icon.ToString() },
                { nameof(IsBackedup), IsBackedup.ToString() },
                { nameof(IsDeleted), IsDeleted.ToString() },
                { nameof(IsError), IsError.ToString() },
                { nameof(LastBackup), Helper.DateCultureInfoTr(LastBackup) },
                { nameof(LastModifyDate), FileExists ? Helper.DateCultureInfoTr(FileInfo().LastWriteTime) : Helper.DateCultureInfoTr(LastBackup) },
                { nameof(Name), Name },
                { nameof(Path), Path },
                { nameof(Sira), Sira.ToString() },
                { nameof(Size), FileExists ? FileInfo().Length.ToString() : Size.ToString() },
                { nameof(UserId), UserId.ToString() }
            });
        }
        #endregion
    }
}

/*
 * Describes a backup entry on top of BaseData's file fields and turns it into form-encoded HTTP
 * content. GetExtensions expands the comma-separated SelectedExtensions into dot-prefixed
 * extensions. ToParamEncode packs the fields into name/value pairs through ParamHelper, reading
 * size and modify date from disk when a file still exists at Path.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Specialized;
using System.Net.Http;
using SybeFen.Functions;
using SybeFen.Functions.Enums;

namespace SybeFen.Models
{
    public class Backup : BaseData
    {
        #region Public Properties
        public BackupTypes BackupTypeId { get; set; }
        public Periods BackupPeriodId { get; set; }
        public DeletePeriodType DeletePeriodType { get; set; }
        public BackupWithExtension BackupWithExtension { get; set; }
        public string SelectedExtensions { get; set; }
        public int UstId { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// For "jpg,png" this returns [".jpg", ".png"]; a null SelectedExtensions gives an empty
        /// array, while an empty string gives ["."] because Split yields one empty entry.
        /// </summary>
        public string[] GetExtensions()
        {
            return SelectedExtensions != null ? SelectedExtensions.Split(',').Select(e => '.' + e).ToArray() : Array.Empty<string>();
        }
        public FormUrlEncodedContent ToParamEncode()
        {
            // Keys are the property names from nameof, and enums are sent as their names. When no
            // file is at Path, LastModifyDate is sent as LastBackup rather than the stored
            // LastModifyDate, and Size is sent as the stored Size.
            return ParamHelper.ToFormUrlEncodedContent(new NameValueCollection
            {
                { nameof(Id), Id.ToString() },
                { nameof(BackupTypeId), BackupTypeId.ToString() },
                { nameof(BackupPeriodId), BackupPeriodId.ToString() },
                { nameof(DeletePeriodType), DeletePeriodType.ToString() },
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
                { nameof(UserId), UserId.ToString() },
                { nameof(UstId), UstId.ToString() }
            });
        }
        #endregion
    }
}

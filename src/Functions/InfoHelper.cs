/*
 * Turns directory and file metadata into name/value sets with the same Name, Path, LastModifyDate
 * and FileAttribute keys, so both travel as one kind of form; files also carry Size.
 */
using System.Collections.Specialized;
using System.Globalization;
using System.IO;

namespace SybeFen.Functions
{
    public static class InfoHelper
    {
        /// <summary>
        /// FileAttribute is fixed at Directory (16) here and Archive (32) for files, not the item's
        /// real attributes. Dates use the current culture's format.
        /// </summary>
        public static NameValueCollection DirectoryInfoToParam(DirectoryInfo info) => new()
        {
            { "Name", info.Name },
            { "Path", info.FullName },
            { "LastModifyDate", info.LastWriteTime.ToString(CultureInfo.CurrentCulture) },
            { "FileAttribute", ((int)FileAttributes.Directory).ToString() }
        };

        public static NameValueCollection FileInfoToParam(FileInfo info) => new()
        {
            { "Name", info.Name },
            { "Path", info.FullName },
            { "LastModifyDate", info.LastWriteTime.ToString(CultureInfo.CurrentCulture) },
            { "FileAttribute", ((int)FileAttributes.Archive).ToString() },
            { "Size", info.Length.ToString() }
        };
    }
}

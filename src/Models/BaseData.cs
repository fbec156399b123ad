/*
 * Common state for a tracked file or folder: ids, location, size, timestamps and deletion flags,
 * plus helpers that look at the file system at Path. The deletion flags are tied together:
 * clearing IsDeleted also clears CompletelyRemoved and its date, and CompletelyRemoved can only
 * become true while IsDeleted is true. When both are assigned, for example in an object
 * initializer or by a deserializer, IsDeleted has to be set first.
 */
using System;
using System.IO;

namespace SybeFen.Models
{
    public class BaseData : Base
    {
        #region Private Fields
        private bool _isDeleted = false;
        private bool _completelyRemoved = false;
        private DateTime? _completelyRemovedDate = null;
        private DateTime? _deletionDate = null;
        #endregion

        #region Public Properties
        public int Id { get; set; }
        public int UserId { get; set; }
        public int Icon { get; set; }
        public FileAttributes FileAttribute { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string BackedupPath { get; set; }
        public long Size { get; set; }
        public DateTime LastModifyDate { get; set; }
        public DateTime LastBackup { get; set; }
        public DateTime? DeletionDate { get => _deletionDate; set => _deletionDate = value; }
        /// <summary>
        /// Backed by _completelyRemovedDate, which the IsDeleted and CompletelyRemoved setters
        /// clear.
        /// </summary>
        public DateTime? CompletelyRemovedDate { get => _completelyRemovedDate; set => _completelyRemovedDate = value; }
        public bool IsBackedup { get; set; }
        public bool IsDeleted
        {
            get
            {
                return _isDeleted;
            }
            set
            {
                _isDeleted = value;
                // Undeleting also wipes the full-removal state, so an item is never completely
                // removed without being deleted.
                if (!_isDeleted)
                {
                    _completelyRemoved = false;
                    _completelyRemovedDate = null;
                }
            }
        }
        public bool CompletelyRemoved
        {
            get
            {
                return _completelyRemoved;
            }
            set
            {
                // While not deleted the incoming value is ignored, so setting CompletelyRemoved =
                // true before IsDeleted = true loses it.
                if (!_isDeleted)
                {
                    _completelyRemoved = false;
                    _completelyRemovedDate = null;
                }
                else
                {
                    _completelyRemoved = value;
                    // Setting false clears the date; setting true keeps whatever date was already
                    // there.
                    if (!_completelyRemoved)
                    {
                        _completelyRemovedDate = null;
                    }
                }
            }
        }
        public bool IsError { get; set; }
        public int Sira { get; set; }
        /// <summary>
        /// These are exact comparisons, so a folder whose attributes are Directory | Hidden gives
        /// false for CheckDirectory.
        /// </summary>
        public bool CheckDirectory => FileAttribute == FileAttributes.Directory;
        public bool CheckArchive => FileAttribute == FileAttributes.Archive;
        public bool FileExists => File.Exists(Path);
        public bool DirectoryExists => Directory.Exists(Path);
        /// <summary>
        /// Both return null when nothing of that kind exists at Path, so callers must check first;
        /// FileInfo() is null for a directory path because File.Exists is false for directories.
        /// </summary>
        public DirectoryInfo DirectoryInfo() => DirectoryExists ? new DirectoryInfo(Path) : null;
        public FileInfo FileInfo() => FileExists ? new FileInfo(Path) : null;
        #endregion
    }
}

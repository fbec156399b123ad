/*
 * Holds portal endpoint names as constants whose values equal their own identifiers through
 * nameof, so AddBackupData is the string "AddBackupData". Renaming a constant therefore changes
 * the endpoint it sends, and the server has to accept the new name.
 */
namespace SybeFen.Functions.ServiceCommand
{
    /// <summary>
    /// Portal endpoint names.
    /// </summary>
    public static class Param
    {
        public const string AddBackupData = nameof(AddBackupData);
        public const string SubFolderAdd = nameof(SubFolderAdd);
        public const string FileAdd = nameof(FileAdd);
        public const string FileBackedupUpdate = nameof(FileBackedupUpdate);
        public const string FileUpdate = nameof(FileUpdate);
        public const string FileMarkDeleteUpdate = nameof(FileMarkDeleteUpdate);
        public const string FileUnMarkDeleteUpdate = nameof(FileUnMarkDeleteUpdate);
        public const string UpdateVersionFile = nameof(UpdateVersionFile);
        public const string BackupUpdate = nameof(BackupUpdate);
        public const string FileRemove = nameof(FileRemove);
        public const string BackupRemove = nameof(BackupRemove);
        public const string SuccessDeleteData = nameof(SuccessDeleteData);
    }
}

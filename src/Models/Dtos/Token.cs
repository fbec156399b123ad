/*
 * Holds the shape of the deserialized sign-in token: FTP host and credentials, a Service, a backup
 * tier numbered 0 or 1, and a nested type carrying a client backup directory.
 */
namespace SybeFen.Models.Dtos
{
    /// <summary>
    /// The decoded sign-in token: FTP account and subscription.
    /// </summary>
    public class Token
    {
        public string FtpHost { get; set; }
        public string FtpUserName { get; set; }
        public string FtpPass { get; set; }
        public Service Service { get; set; }
        public BackupType backupType { get; set; }

        public enum BackupType
        {
            Standard = 0,
            Premium = 1
        }

        public class Backup
        {
            public string clientBackupDir { get; set; }
        }
    }
}

/*
 * Wraps a nested pair of a token backup entry and its SubFile.
 */
namespace SybeFen.Models.Dtos
{
    public class HasBackup
    {
        public class BackupInfo
        {
            public Token.Backup Backup { get; set; }
            public SubFile SubFile { get; set; }
        }
    }
}

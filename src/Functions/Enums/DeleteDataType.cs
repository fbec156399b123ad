/*
 * Kinds of deletable data, numbered from zero; nothing here attaches display text.
 */
namespace SybeFen.Functions.Enums
{
    public enum DeleteDataType
    {
        BackupData = 0,
        Folder = 1,
        SubFile = 2,
        VersionFile = 3
    }
}

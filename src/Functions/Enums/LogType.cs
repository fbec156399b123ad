/*
 * Log entry categories, numbered zero through four, Info to Error.
 */
namespace SybeFen.Functions.Enums
{
    public enum LogType
    {
        Info = 0,
        Download = 1,
        Delete = 2,
        Success = 3,
        Error = 4
    }
}

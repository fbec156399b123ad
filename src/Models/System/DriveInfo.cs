/*
 * Plain snapshot of one drive's details. It is not System.IO.DriveInfo, so the using directives
 * decide which of the two a bare DriveInfo name means.
 */
namespace SybeFen.Models.System
{
    public class DriveInfo
    {
        public string Drive { get; set; }
        public string DriveType { get; set; }
        public string VolumeLabel { get; set; }
        public bool IsReady { get; set; }
        public long TotalSize { get; set; }
        public long AvailableFreeSpace { get; set; }
        public long UsedSpace { get; set; }
    }
}

/*
 * Plain data holder for one download: folder, save path, remote path and size.
 */
namespace SybeFen.Models.Dtos
{
    public class DownloadData
    {
        public string FolderPath { get; set; }
        public string SavePath { get; set; }
        public string RemotePath { get; set; }
        public long Size { get; set; }
    }
}

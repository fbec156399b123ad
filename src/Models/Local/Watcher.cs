/*
 * Groups a path and a filter string with a FileSystemWatcher instance.
 */
using System.IO;

namespace SybeFen.Models.Local
{
    public class Watcher
    {
        public string Path { get; set; }
        public FileSystemWatcher FileSystemWatcher { get; set; }
        public string Filter { get; set; }
    }
}

using SybeFen.Models;

namespace SybeFen.Functions
{
    /// <summary>
    /// The items a watcher event works on.
    /// </summary>
    public class IOHelper
    {
        public SubFile subFile;
        public Backup subFolder;
        public Backup parentFolder;
    }
}

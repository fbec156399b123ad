/*
 * Adds CloudService fields for request parameters, a parent folder and an event context, plus a
 * helper that passes a folder's Id and the current local time to FolderHierarchyUpdate.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using SybeFen.Models;

namespace SybeFen
{
    public partial class CloudService : Form
    {
        private SubFile subFile;
        private NameValueCollection param = new NameValueCollection();
        private Backup parentFolder;
        private dynamic backedUpEventContext;

        private void backupIcon(Backup folder) => FolderHierarchyUpdate(folder.Id, DateTime.Now);
    }
}

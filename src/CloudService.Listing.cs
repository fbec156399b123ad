/*
 * Builds and drives the cloud backup browser: it fills the folder and trash lists from the local
 * SQLite tables, keeps back-navigation stacks, and enables the list context menu to match the
 * selection. _backFolderPaths and _backTrashPaths hold the folders entered, newest last; an empty
 * stack means the top level is shown. ListFoldersAndFiles pushes onto the folder stack and
 * HandleTabSelection pops it to step back up. The context menu reads the same stack to choose
 * between top-level and nested version lookups, and selected list items are turned into download
 * jobs through FtpNowDownload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FluentFTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using SybeFen.Functions.SQLite;
using SybeFen.Models;
using SybeFen.Models.Dtos;
using System.IO;
using System.Runtime.InteropServices;
using Exception = System.Exception;
using Formatting = System.Xml.Formatting;

namespace SybeFen
{
	public partial class CloudService : Form
	{
		/// <summary>
		/// Doubles each single quote so a path can sit inside a quoted SQL string literal, e.g.
		/// O'Brien becomes O''Brien; null passes through as null. Ids are interpolated unquoted and
		/// do not go through it.
		/// </summary>
		private static string EscapeSql(string value) => value?.Replace("'", "''");

		/// <summary>
		/// Resets every item's enabled state on each opening, because the menu is shared by all
		/// list items and keeps its last state otherwise.
		/// </summary>
		private void ListItemCtxMenuOpened(object sender, EventArgs e)
		{
			// Versioned starts disabled and is re-enabled only by ListItemVersionsOperation when
			// moved versions are found.
			lvCtxMenuItemVersioned.Enabled = false;
			
			if (listViewFolders.SelectedItems.Count == 0)
			{
				lvCtxMenuItemSil.Enabled = false;
				lvCtxMenuItemAyar.Enabled = false;
				lvCtxMenuItemBackup.Enabled = false;
				lvCtxMenuItemDownload.Enabled = false;
				lvCtxMenuItemOpenFolder.Enabled = false;
				
				return;
			}

			var item = (BaseData)listViewFolders.SelectedItems[0].Tag;
			
			// Open Folder is enabled only for folder items that carry a tooltip; otherwise it is
			// disabled.
			if (!string.IsNullOrEmpty(listViewFolders.SelectedItems[0].ToolTipText))
				lvCtxMenuItemOpenFolder.Enabled = item.CheckDirectory;
			else
				lvCtxMenuItemOpenFolder.Enabled = false;
			
			// While _isSubControl is set, the actions are disabled and given a tooltip, and the
			// handler returns before the version submenu is built.
			if (_isSubControl)
			{
				lvCtxMenuItemSil.Enabled = false;
				lvCtxMenuItemAyar.Enabled = false;
				lvCtxMenuItemBackup.Enabled = false;
				lvCtxMenuItemDownload.Enabled = false;
				lvCtxMenuItemSil.ToolTipText = "Devam eden işlemler var! şuanda kullanılamaz";
				lvCtxMenuItemAyar.ToolTipText = "Devam eden işlemler var! şuanda kullanılamaz";
				lvCtxMenuItemBackup.ToolTipText = "Devam eden işlemler var! şuanda kullanılamaz";
				lvCtxMenuItemDownload.ToolTipText = "Devam eden işlemler var! şuanda kullanılamaz";
				
				return;
			}
			
			// The busy tooltips from an earlier opening are cleared once operations are over.
			lvCtxMenuItemAyar.ToolTipText = "";
			lvCtxMenuItemBackup.ToolTipText = "";
			lvCtxMenuItemDownload.ToolTipText = "";
			// Download depends only on whether the selected item has been backed up.
			lvCtxMenuItemDownload.Enabled = item.IsBackedup;
				
			// An empty folder stack means the top-level list is shown, so the selection is a
			// backup root and is passed as a root file.
			if (_backFolderPaths.Count == 0)
			{
				lvCtxMenuItemSil.ToolTipText = _isSubControl ? "Dosyalar Kontrol edildiği için şuan silme işlemi çalışamaz" : "";
				lvCtxMenuItemSil.Enabled = !_isSubControl;
				    
				lvCtxMenuItemAyar.Enabled = true;
				lvCtxMenuItemBackup.Enabled = true;
				
				ListItemVersionsOperation(item, true);
			}
			else
			{
				lvCtxMenuItemSil.Enabled = false;
				lvCtxMenuItemAyar.Enabled = false;
				lvCtxMenuItemBackup.Enabled = false;
				ListItemVersionsOperation(item, false);
			}
		}

		
		/// <summary>
		/// Rebuilds the Versioned submenu with one entry per moved version of the given file, each
		/// with its own download child. Top-level items are matched by RootId with IsRootFile=1,
		/// nested ones by FileId; non-archive items disable the menu.
		/// </summary>
		private void ListItemVersionsOperation(BaseData data, bool isRootFile)
		{
			// Cleared first so entries from the previously selected item do not remain.
			lvCtxMenuItemVersioned.DropDownItems.Clear();
			
			if (data.FileAttribute == FileAttributes.Archive)
			{
				if (isRootFile)
				{
					var rootFile = _localSql.FetchSingle<SubFile>($"SELECT * FROM {TableNames.Backup} WHERE Id={data.Id} LIMIT 1");
					
					if (_localSql.CheckIfExists($"SELECT COUNT(*) FROM {TableNames.VersionedFileData} WHERE IsMoved=1 and IsRootFile=1 AND RootId={rootFile.Id}"))
					{
						lvCtxMenuItemVersioned.Enabled = true;
						var versions = _localSql.ExecuteQueryAndFetchData<VersionedFileData>($"SELECT * FROM {TableNames.VersionedFileData} WHERE IsMoved=1 AND IsRootFile=1 AND RootId={rootFile.Id}");
						foreach (var toolStripMenuItem in versions.Select(versionedFileData => new ToolStripMenuItem
						         {
							         Text = $"{versionedFileData.Name} - {versionedFileData.CreatedDate:g}",
							         Image = imageListActions.Images["checked.png"],
							         ToolTipText = versionedFileData.IsDeleted ? "Yakında silinecek!" : versionedFileData.Name,
							         Tag = versionedFileData
						         }))
						{
							// Each version entry gets a separate download child; the version
							// record stays in the parent's Tag for the click handler.
							var downloadMenuItem = new ToolStripMenuItem
							{
								Text = "İndir",
								Image = imageListActions.Images["download-new.png"]
							};
							downloadMenuItem.Click += VersionedSubItemOnClick;
							toolStripMenuItem.DropDownItems.Add(downloadMenuItem);

							lvCtxMenuItemVersioned.DropDownItems.Add(toolStripMenuItem);
						}
					}

				}
				else
				{
					var subFile = _localSql.FetchSingle<SubFile>($"SELECT * FROM {TableNames.SubFile} WHERE Id={data.Id} LIMIT 1");

					if (_localSql.CheckIfExists($"SELECT COUNT(*) FROM {TableNames.VersionedFileData} WHERE IsMoved=1 and FileId={subFile.Id}"))
					{
						lvCtxMenuItemVersioned.Enabled = true;
						var versions = _localSql.ExecuteQueryAndFetchData<VersionedFileData>($"SELECT * FROM {TableNames.VersionedFileData} WHERE IsMoved=1 and FileId={subFile.Id}");
						foreach (var toolStripMenuItem in versions.Select(versionedFileData => new ToolStripMenuItem
						         {
							         Text = $"{versionedFileData.Name} - {versionedFileData.CreatedDate:g}",
							         Image = imageListActions.Images["checked.png"],
							         ToolTipText = versionedFileData.IsDeleted ? "Yakında silinecek!" : versionedFileData.Name,
							         Tag = versionedFileData
						         }))
						{
							var downloadMenuItem = new ToolStripMenuItem
							{
								Text = "İndir",
								Image = imageListActions.Images["download-new.png"]
							};
							downloadMenuItem.Click += VersionedSubItemOnClick;
							toolStripMenuItem.DropDownItems.Add(downloadMenuItem);

							lvCtxMenuItemVersioned.DropDownItems.Add(toolStripMenuItem);
						}
					}
				}
			}
			else
			{
				lvCtxMenuItemVersioned.Enabled = false;
			}
		}
		
		/// <summary>
		/// Loads the child folders and files of a folder into _folderFileData and shows them. With
		/// data null the focused list item is used. When history is true the folder is pushed onto
		/// _backFolderPaths so the back button can return to it.
		/// </summary>
		private void ListFoldersAndFiles(BaseData data, bool history = true)
		{
			if (data == null)
			{
				var folderData = (BaseData)listViewFolders.FocusedItem.Tag;
				var folder = _localSql.FetchSingle<Backup>($"SELECT * FROM {TableNames.Backup} WHERE Path='{EscapeSql(folderData.Path)}' and Id={folderData.Id} LIMIT 1");

				var subFolders = _localSql.ExecuteQueryAndFetchData<Backup>($"SELECT * FROM {TableNames.Backup} WHERE UstId={folder.Id}");
				
				var subFiles = _localSql.ExecuteQueryAndFetchData<SubFile>($"SELECT * FROM {TableNames.SubFile} WHERE FolderId={folder.Id}");
				_folderFileData = new { folders = subFolders, files = subFiles, status = true};
				if (history)
					_backFolderPaths.Add(folderData);
			}
			else
			{
				var folder = _localSql.FetchSingle<Backup>($"SELECT * FROM {TableNames.Backup} WHERE Path='{EscapeSql(data.Path)}' and Id={data.Id} LIMIT 1");

				var subFolders = _localSql.ExecuteQueryAndFetchData <Backup>($"SELECT * FROM {TableNames.Backup} WHERE UstId={folder.Id}");
				
				var subFiles = _localSql.ExecuteQueryAndFetchData<SubFile>($"SELECT * FROM {TableNames.SubFile} WHERE FolderId={folder.Id}");
				_folderFileData = new { folders = subFolders, files = subFiles, status = true};
				if (history)
					_backFolderPaths.Add(data);
			}

			
			// _folderFileData is held as an anonymous object, so its status is read through
			// dynamic.
			if ((bool)((dynamic)_folderFileData).status)
			{
				tsBtnBack.Enabled = true;
				GetFileData((dynamic)_folderFileData, history, !history);
			}
			else
			{
				tsBtnBack.Enabled = true;
				GetFileData((dynamic)_folderFileData, history);
			}

			lvCtxMenuItemYenile.Enabled = true;
			tsBtnRefresh.Enabled = true;
			tsBtnRefresh.Visible = true;
		}

		/// <summary>
		/// Steps one level back: pops the newest stack entry and shows its parent folder. If that
		/// entry's UstId is 0 it is a top level folder, so the backup list is reloaded instead.
		/// </summary>
		private void HandleTabSelection(ICollection<BaseData> backPaths, bool isBackData)
		{
			var lastEntry = backPaths.Last();

			var folder = _localSql.FetchSingle<Backup>($"SELECT * FROM {TableNames.Backup} WHERE Path='{EscapeSql(lastEntry.Path)}' and Id={lastEntry.Id} LIMIT 1");
			backPaths.Remove(backPaths.Last());
			
			// The anonymous result is serialized and deserialized so it can be read as a dynamic
			// JObject; data then comes back as a JObject and is converted with ToObject.
			dynamic folderData = (folder.UstId == 0
				? JsonConvert.SerializeObject(new { isMoreBack = false, status = true, data = folder })
				: JsonConvert.SerializeObject(new
				{
					isMoreBack = true,
					status = true,
					data = _localSql.FetchSingle<Backup>($"SELECT * FROM {TableNames.Backup} WHERE Id={folder.UstId} LIMIT 1")
				}));
			folderData = JsonConvert.DeserializeObject(folderData);
            
			// A refresh is flagged only when stepping back to the top level.
			_refreshControl = !(bool)folderData.isMoreBack;
            
			if ((bool)folderData.status)
			{
				if ((bool)folderData.isMoreBack)
				{
					ListFoldersAndFiles(((JObject)folderData.data).ToObject<BaseData>(), isBackData);
				}
				else
				{
					GetBackupData(false, false, true);
				}
			}
			else
			{
				GetBackupData(false, false, true);
			}
		}

		/// <summary>
		/// Açıklama :
		/// Gelen klasörleri tara son dosya durumu eğer silinmiş folderse verileri al.
		/// Eğer silinmiş değilse verileri alma
		/// </summary>
		/// <param name="folder"></param>
		/// <returns>Eğer silinmiş klasör varsa true yoksa false döndürür.</returns>
		private bool AnyDeletedFileInFolder(Backup folder)
		{
			// The recursive CTE starts from the given folder and repeatedly adds rows whose UstId
			// matches an Id already collected, covering the whole subtree. The outer SELECT
			// returns a single 1 or 0 depending on whether any SubFile in that subtree has
			// IsDeleted = 1.
			string sql = $@"WITH RecursiveFolder AS (
    -- Anchor member definition
    SELECT Id, UstId, 0 AS Level
    FROM {TableNames.Backup}
    WHERE Id = {folder.Id}  -- Başlangıç klasörünün ID'si burada belirtilir

    UNION ALL

    -- Recursive member definition
    SELECT b.Id, b.UstId, Level + 1
    FROM Backup b
    INNER JOIN RecursiveFolder rf ON b.UstId = rf.Id
)
SELECT CASE 
    WHEN EXISTS (
        SELECT 1 
        FROM {TableNames.SubFile} sf
        INNER JOIN RecursiveFolder rf ON sf.FolderId = rf.Id
        WHERE sf.IsDeleted = 1
    ) THEN CAST(1 AS BIT)
    ELSE CAST(0 AS BIT)
END AS AnyDeletedFileExists;";

			return _localSql.CheckIfExists(sql);
		}

		/// <summary>
		/// Opens a folder in the trash view. Archive items are ignored, the folder is pushed onto
		/// _backTrashPaths, and only subfolders that contain a deleted file somewhere below them
		/// are listed.
		/// </summary>
		private void listViewFolderTrash_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (((BaseData)listViewFolderTrash.SelectedItems[0].Tag).CheckArchive)
				return;

			var folderData = (BaseData)listViewFolderTrash.FocusedItem.Tag;
			_backTrashPaths.Add(folderData);
			tsBtnBack.Enabled = true;
			
			var folder = _localSql.FetchSingle<Backup>($"SELECT * FROM {TableNames.Backup} WHERE Path='{EscapeSql(folderData.Path)}' and Id={folderData.Id} LIMIT 1");

			var subFolders = _localSql.ExecuteQueryAndFetchData<Backup>($"SELECT * FROM {TableNames.Backup} WHERE UstId={folder.Id}");
			// Runs the recursive query once per subfolder, so a folder with ten children costs ten
			// queries.
			var foldersWithDeletedFiles = subFolders.Where(AnyDeletedFileInFolder).ToList();
			
			// Files of the opened folder are listed without filtering on IsDeleted.
			var subFiles = _localSql.ExecuteQueryAndFetchData<SubFile>($"SELECT * FROM {TableNames.SubFile} WHERE FolderId={folder.Id}");
			dynamic trashFolderFileData = new { folders = foldersWithDeletedFiles, files = subFiles, status = true};
			
			GetFileData(trashFolderFileData, false, !folderData.IsDeleted);
		}

		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Back is enabled when the newly selected tab has its own history; any other tab keeps
			// the button as it was.
			tsBtnBack.Enabled = tabControl1.SelectedIndex switch
			{
				0 => _backFolderPaths.Count != 0,
				1 => _backTrashPaths.Count != 0,
				_ => tsBtnBack.Enabled
			};
		}


		/// <summary>
		/// Seçilen Datalar Dosya mı yoksa Klasör mü kontrolü eğer Gelen Liste Narmal Liste ise hepsi direk Dosyadır
		/// aksi halde zaten içinden geldiğimiz bütün datalar klasördür
		/// </summary>
		/// <param name="listItems"></param>
		/// <param name="hasBackPaths"></param>
		/// <param name="listType">True is normalFile</param>
		/// <returns></returns>
		private List<DownloadData> CollectDownloadData(ListView.SelectedListViewItemCollection listItems, bool hasBackPaths, bool listType = true)
		{
			// Collects the download jobs for all selected items into one flat list, since
			// FtpNowDownload can return several per item.
			var downloads = new List<DownloadData>();
			
			foreach (ListViewItem listViewItem in listItems)
			{
				// The archive flag is only honoured when hasBackPaths is true; otherwise every
				// item is passed as non-archive.
				var isArchive = hasBackPaths && ((BaseData)listViewItem.Tag).CheckArchive;
				
				var item = (BaseData)listViewItem.Tag;
				
				downloads.AddRange(FtpNowDownload(item.Id, isArchive, listType));
			}

			return downloads;
		}
	}
}

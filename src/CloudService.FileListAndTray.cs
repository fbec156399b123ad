/*
 * Fills the folder list or the trash list from a server reply and manages the window's tray
 * behaviour. GetFileData turns the reply into JSON tokens, then adds folder entries before file
 * entries to whichever list is chosen. Closing, resizing and tray double-clicks hide the window to
 * the tray icon or bring it back, depending on the login state and on user settings fetched from
 * the server. NotifyInfo shows tray balloons only when those settings allow it.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using System.Windows.Forms;
using System.IO;
using SybeFen.Functions;
using Newtonsoft.Json;
using SybeFen.Models;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using Microsoft.Win32;

namespace SybeFen
{
    public partial class CloudService : Form
    {
        private void GetFileData(dynamic reqData, bool isFolderList = true, bool isTrashFile = false)
        {
            // The serialize and deserialize round trip turns any input object into a dynamic JSON
            // token, so missing members read as null and the arrays can be cast to JArray below.
            reqData = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(reqData));
            if (isFolderList)
                listViewFolders.Items.Clear();
            else
                listViewFolderTrash.Items.Clear();

            // Only returns when both lists are missing; if just one is missing, its loop below
            // runs over an empty list.
            if (reqData.folders == null && reqData.files == null)
                return;

            // Klasörleri ekle
            foreach (var folder in (reqData.folders as JArray)?.ToObject<List<Backup>>() ?? new List<Backup>())
            {
                // Tag keeps the whole model object on the item, and ImageIndex selects an icon
                // from the list view's image list.
                var listViewItem = new ListViewItem()
                {
                    Text = folder.Name,
                    ToolTipText = folder.Path,
                    ImageIndex = folder.Icon,
                    Tag = folder
                };
                // When isFolderList is true, deleted entries are skipped so the main list shows
                // only live items.
                if (isFolderList)
                {
                    lvCtxMenuItemYenile.Enabled = true;
                    tsBtnRefresh.Enabled = true;
                    if (!folder.IsDeleted)
                        listViewFolders.Items.Add(listViewItem);
                    else
                        continue;
                }
                else
                {
                    listViewFolderTrash.Items.Add(listViewItem);
                }
            }

            // Dosyaları ekle
            foreach (var file in (reqData.files as JArray)?.ToObject<List<SubFile>>() ?? new List<SubFile>())
            {
                var listViewItem = new ListViewItem()
                {
                    Text = file.Name,
                    ToolTipText = file.Path,
                    ImageIndex = file.Icon,
                    Tag = file
                };
                if (isFolderList)
                {
                    lvCtxMenuItemYenile.Enabled = true;
                    tsBtnRefresh.Enabled = true;
                    if (!file.IsDeleted)
                        listViewFolders.Items.Add(listViewItem);
                    else
                        continue;
                }
                else
                {
                    // In trash mode only files flagged as deleted are listed.
                    if(file.IsDeleted)
                        listViewFolderTrash.Items.Add(listViewItem);
                }
            }

            // The refresh controls are enabled here too, so they become active even when both
            // arrays are present but empty; the early return above leaves them untouched.
            lvCtxMenuItemYenile.Enabled = true;
            tsBtnRefresh.Enabled = true;
        }

        /// <summary>
        /// Both branches cancel the close, so closing the window never ends the form through this
        /// handler; it is only minimized, and also hidden when no login is active.
        /// </summary>
        private void Cloud_FormClosing(object sender, FormClosingEventArgs e)
        {
            Debug.WriteLine($"Cloud_FormClosing");
            if (_isLogin)
            {
                e.Cancel = true;
                WindowState = FormWindowState.Minimized;
            }
            else
            {
                e.Cancel = true;
                WindowState = FormWindowState.Minimized;
                Hide();
            }
        }

        /// <summary>
        /// Each call fetches the user settings from the server first, so a balloon appears only
        /// when the IsNotify setting is true.
        /// </summary>
        private async void NotifyInfo(string name, string title, string content = "", int time = 2000)
        {
            await Client.ServerReq("GetUserSettings", onData: (o) =>
            {
                if (!(bool)o.data.IsNotify)
                    return;

                // The name becomes the tray icon's tooltip text, and time is passed to
                // ShowBalloonTip as milliseconds.
                minCloud.Text = name;
                minCloud.BalloonTipTitle = title;
                minCloud.BalloonTipText = content;
                minCloud.BalloonTipIcon = ToolTipIcon.Info;
                minCloud.ShowBalloonTip(time);
            });
        }

        private void Cloud_Resize(object sender, EventArgs e)
        {
            // When logged in, minimizing moves the window into the tray; otherwise the window is
            // shown and the tray icon is removed.
            if (Login.IsLogin)
            {
                if (WindowState == FormWindowState.Minimized)
                {
                    Hide();
                    minCloud.Icon = this.Icon;
                    minCloud.Visible = true;
                    NotifyInfo("SybeFen", "Yedekleme arka planda çalışıyor.", "Program sağ alt köşede konumlandı.", 2000);
                }
                // Under Mono a window hidden to the tray is shown minimized again (and hidden
                // above), so the tray restore is finished once it reports its normal state.
                else if (!Visible && minCloud.Visible)
                    Show();
            }
            else
            {
                Show();
                minCloud.Icon = null;
                minCloud.Visible = false;
            }
        }

        private async void minCloud_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                // The window is restored only when the IsRemoteControl setting is false; when it
                // is true, a warning is shown instead and the window stays hidden.
                await Client.ServerReq("GetUserSettings", onData: (o) =>
                {
                    if (!(bool)o.data.IsRemoteControl)
                    {
                        Show();
                        WindowState = FormWindowState.Normal;
                    }
                    else
                    {
                        MessageBox.Show("Yönetim sayfası kapalı! Lütfen Yetkilinize Danışınız.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                });
            }
            else
            {
                // Minimizing here also raises Resize, which hides the window again and may show
                // the tray balloon.
                WindowState = FormWindowState.Minimized;
                Hide();
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
        }

        private bool IsPathADrive(string path)
        {
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                // Drive names include the trailing separator, so on Windows "c:\" matches drive
                // "C:\" because the comparison ignores case, while "C:" without the backslash does
                // not match.
                if (d.Name.Equals(path, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}

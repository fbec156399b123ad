namespace SybeFen
{
    partial class CloudService
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CloudService));
            minCloud = new System.Windows.Forms.NotifyIcon(components);
            selectFolder = new System.Windows.Forms.FolderBrowserDialog();
            bgSubFileWork = new System.ComponentModel.BackgroundWorker();
            columnFolderName = new System.Windows.Forms.ColumnHeader();
            columnFolderPath = new System.Windows.Forms.ColumnHeader();
            columnBackup = new System.Windows.Forms.ColumnHeader();
            columnBackupDate = new System.Windows.Forms.ColumnHeader();
            listItemCtxMenu = new System.Windows.Forms.ContextMenuStrip(components);
            lvCtxMenuItemOpenFolder = new System.Windows.Forms.ToolStripMenuItem();
            lvCtxMenuItemBackup = new System.Windows.Forms.ToolStripMenuItem();
            lvCtxMenuItemDownload = new System.Windows.Forms.ToolStripMenuItem();
            lvCtxMenuItemYenile = new System.Windows.Forms.ToolStripMenuItem();
            lvCtxMenuItemSil = new System.Windows.Forms.ToolStripMenuItem();
            lvCtxMenuItemAyar = new System.Windows.Forms.ToolStripMenuItem();
            lvCtxMenuItemVersioned = new System.Windows.Forms.ToolStripMenuItem();
            imgListFolder = new System.Windows.Forms.ImageList(components);
            toolStrip1 = new System.Windows.Forms.ToolStrip();
            tsBtnFolderAdd = new System.Windows.Forms.ToolStripButton();
            tsBtnFileAdd = new System.Windows.Forms.ToolStripButton();
            tsBtnBack = new System.Windows.Forms.ToolStripButton();
            tsBtnRefresh = new System.Windows.Forms.ToolStripButton();
            tsBtnDropDownSettings = new System.Windows.Forms.ToolStripDropDownButton();
            ctxTsMenu = new System.Windows.Forms.ContextMenuStrip(components);
            ctxMenuGeneralSettings = new System.Windows.Forms.ToolStripMenuItem();
            ctxMenuLogout = new System.Windows.Forms.ToolStripMenuItem();
            panel1 = new System.Windows.Forms.Panel();
            lbl_TrashLastDateTitle = new System.Windows.Forms.Label();
            lbl_TrashLastDate = new System.Windows.Forms.Label();
            lbl_LastBackup = new System.Windows.Forms.Label();
            lbl_LastBackupTitle = new System.Windows.Forms.Label();
            lbl_DirSize = new System.Windows.Forms.Label();
            lbl_DirSizeTitle = new System.Windows.Forms.Label();
            lbl_DirPath = new System.Windows.Forms.Label();
            lbl_DirPathTitle = new System.Windows.Forms.Label();
            lbl_DirName = new System.Windows.Forms.Label();
            lbl_DirNameTitle = new System.Windows.Forms.Label();
            timer_BackupService = new System.Windows.Forms.Timer(components);
            progressFtpBackup = new System.Windows.Forms.ProgressBar();
            lblproc1 = new System.Windows.Forms.Label();
            bgwFileFolderControl = new System.ComponentModel.BackgroundWorker();
            bgwFilesControl = new System.ComponentModel.BackgroundWorker();
            tabControl1 = new System.Windows.Forms.TabControl();
            tabPage1 = new System.Windows.Forms.TabPage();
            listViewFolders = new System.Windows.Forms.ListView();
            tabPage2 = new System.Windows.Forms.TabPage();
            listViewFolderTrash = new System.Windows.Forms.ListView();
            listTrashCtxMenu = new System.Windows.Forms.ContextMenuStrip(components);
            trashBtnRestoreAndDownload = new System.Windows.Forms.ToolStripMenuItem();
            trashBtnRestore = new System.Windows.Forms.ToolStripMenuItem();
            trashBtnDownload = new System.Windows.Forms.ToolStripMenuItem();
            trashBtnRemoveCompletely = new System.Windows.Forms.ToolStripMenuItem();
            tabPage3 = new System.Windows.Forms.TabPage();
            listViewActions = new System.Windows.Forms.ListView();
            clmIcon = new System.Windows.Forms.ColumnHeader();
            clmType = new System.Windows.Forms.ColumnHeader();
            clmContent = new System.Windows.Forms.ColumnHeader();
            clmDate = new System.Windows.Forms.ColumnHeader();
            imageListActions = new System.Windows.Forms.ImageList(components);
            lblproc2 = new System.Windows.Forms.Label();
            selectFile = new System.Windows.Forms.OpenFileDialog();
            timer_MainControl = new System.Windows.Forms.Timer(components);
            lbl_loading = new System.Windows.Forms.Label();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            label1 = new System.Windows.Forms.Label();
            lbl_timerRemaining = new System.Windows.Forms.Label();
            listItemCtxMenu.SuspendLayout();
            toolStrip1.SuspendLayout();
            ctxTsMenu.SuspendLayout();
            panel1.SuspendLayout();
            tabControl1.SuspendLayout();
            tabPage1.SuspendLayout();
            tabPage2.SuspendLayout();
            listTrashCtxMenu.SuspendLayout();
            tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // minCloud
            // 
            minCloud.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            minCloud.BalloonTipText = "Cloud Aktif";
            minCloud.BalloonTipTitle = "Cloud";
            minCloud.Icon = (System.Drawing.Icon)resources.GetObject("minCloud.Icon");
            minCloud.Text = "Cloud";
            minCloud.MouseDoubleClick += minCloud_MouseDoubleClick;
            // 
            // columnFolderName
            // 
            columnFolderName.Text = "Folder Name";
            columnFolderName.Width = 150;
            // 
            // columnFolderPath
            // 
            columnFolderPath.Text = "Folder Path";
            columnFolderPath.Width = 400;
            // 
            // columnBackup
            // 
            columnBackup.Text = "Yedeklendi";
            columnBackup.Width = 90;
            // 
            // columnBackupDate
            // 
            columnBackupDate.Text = "Yedeklenme Tarihi";
            columnBackupDate.Width = 225;
            // 
            // listItemCtxMenu
            // 
            listItemCtxMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
            listItemCtxMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { lvCtxMenuItemOpenFolder, lvCtxMenuItemBackup, lvCtxMenuItemDownload, lvCtxMenuItemYenile, lvCtxMenuItemSil, lvCtxMenuItemAyar, lvCtxMenuItemVersioned });
            listItemCtxMenu.Name = "listItemCtxMneu";
            listItemCtxMenu.Size = new System.Drawing.Size(211, 186);
            listItemCtxMenu.Opened += ListItemCtxMenuOpened;
            // 
            // lvCtxMenuItemOpenFolder
            // 
            lvCtxMenuItemOpenFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold);
            lvCtxMenuItemOpenFolder.Image = (System.Drawing.Image)resources.GetObject("lvCtxMenuItemOpenFolder.Image");
            lvCtxMenuItemOpenFolder.Name = "lvCtxMenuItemOpenFolder";
            lvCtxMenuItemOpenFolder.Size = new System.Drawing.Size(210, 26);
            lvCtxMenuItemOpenFolder.Text = "Klasörde Aç";
            lvCtxMenuItemOpenFolder.Click += lvCtxMenuItemOpenFolder_Click;
            // 
            // lvCtxMenuItemBackup
            // 
            lvCtxMenuItemBackup.Enabled = false;
            lvCtxMenuItemBackup.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold);
            lvCtxMenuItemBackup.Image = (System.Drawing.Image)resources.GetObject("lvCtxMenuItemBackup.Image");
            lvCtxMenuItemBackup.Name = "lvCtxMenuItemBackup";
            lvCtxMenuItemBackup.Size = new System.Drawing.Size(210, 26);
            lvCtxMenuItemBackup.Text = "Şimdi Yedekle";
            lvCtxMenuItemBackup.Click += lvCtxMenuItemBackup_Click;
            // 
            // lvCtxMenuItemDownload
            // 
            lvCtxMenuItemDownload.Enabled = false;
            lvCtxMenuItemDownload.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold);
            lvCtxMenuItemDownload.Image = (System.Drawing.Image)resources.GetObject("lvCtxMenuItemDownload.Image");
            lvCtxMenuItemDownload.Name = "lvCtxMenuItemDownload";
            lvCtxMenuItemDownload.Size = new System.Drawing.Size(210, 26);
            lvCtxMenuItemDownload.Text = "İndir";
            lvCtxMenuItemDownload.Click += lvCtxMenuItemDownload_Click;
            // 
            // lvCtxMenuItemYenile
            // 
            lvCtxMenuItemYenile.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold);
            lvCtxMenuItemYenile.Image = (System.Drawing.Image)resources.GetObject("lvCtxMenuItemYenile.Image");
            lvCtxMenuItemYenile.Name = "lvCtxMenuItemYenile";
            lvCtxMenuItemYenile.Size = new System.Drawing.Size(210, 26);
            lvCtxMenuItemYenile.Text = "Yenile";
            lvCtxMenuItemYenile.Click += lvCtxMenuItemYenile_Click;
            // 
            // lvCtxMenuItemSil
            // 
            lvCtxMenuItemSil.Enabled = false;
            lvCtxMenuItemSil.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold);
            lvCtxMenuItemSil.Image = (System.Drawing.Image)resources.GetObject("lvCtxMenuItemSil.Image");
            lvCtxMenuItemSil.Name = "lvCtxMenuItemSil";
            lvCtxMenuItemSil.Size = new System.Drawing.Size(210, 26);
            lvCtxMenuItemSil.Text = "Kaldır";
            lvCtxMenuItemSil.Click += lvCtxMenuItemSil_Click;
            // 
            // lvCtxMenuItemAyar
            // 
            lvCtxMenuItemAyar.Enabled = false;
            lvCtxMenuItemAyar.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold);
            lvCtxMenuItemAyar.Image = (System.Drawing.Image)resources.GetObject("lvCtxMenuItemAyar.Image");
            lvCtxMenuItemAyar.Name = "lvCtxMenuItemAyar";
            lvCtxMenuItemAyar.Size = new System.Drawing.Size(210, 26);
            lvCtxMenuItemAyar.Text = "Ayarlar";
            lvCtxMenuItemAyar.Click += lvCtxMenuItemAyar_Click;
            // 
            // lvCtxMenuItemVersioned
            // 
            lvCtxMenuItemVersioned.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold);
            lvCtxMenuItemVersioned.Image = (System.Drawing.Image)resources.GetObject("lvCtxMenuItemVersioned.Image");
            lvCtxMenuItemVersioned.Name = "lvCtxMenuItemVersioned";
            lvCtxMenuItemVersioned.Size = new System.Drawing.Size(210, 26);
            lvCtxMenuItemVersioned.Text = "Versiyonlar";
            // 
            // imgListFolder
            // 
            imgListFolder.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imgListFolder.ImageStream");
            imgListFolder.TransparentColor = System.Drawing.Color.Transparent;
            imgListFolder.Images.SetKeyName(0, "folder2.png");
            imgListFolder.Images.SetKeyName(1, "folder-complete.png");
            imgListFolder.Images.SetKeyName(2, "folder-remove.png");
            imgListFolder.Images.SetKeyName(3, "file.png");
            imgListFolder.Images.SetKeyName(4, "file-backup.png");
            imgListFolder.Images.SetKeyName(5, "file-delete.png");
            // 
            // toolStrip1
            // 
            toolStrip1.AutoSize = false;
            toolStrip1.BackColor = System.Drawing.Color.Transparent;
            toolStrip1.GripMargin = new System.Windows.Forms.Padding(0);
            toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            toolStrip1.ImageScalingSize = new System.Drawing.Size(40, 40);
            toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { tsBtnFolderAdd, tsBtnFileAdd, tsBtnBack, tsBtnRefresh, tsBtnDropDownSettings });
            toolStrip1.Location = new System.Drawing.Point(0, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Padding = new System.Windows.Forms.Padding(3);
            toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            toolStrip1.Size = new System.Drawing.Size(1379, 66);
            toolStrip1.TabIndex = 11;
            toolStrip1.Text = "toolStrip1";
            // 
            // tsBtnFolderAdd
            // 
            tsBtnFolderAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsBtnFolderAdd.Enabled = false;
            tsBtnFolderAdd.Image = (System.Drawing.Image)resources.GetObject("tsBtnFolderAdd.Image");
            tsBtnFolderAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            tsBtnFolderAdd.Name = "tsBtnFolderAdd";
            tsBtnFolderAdd.Padding = new System.Windows.Forms.Padding(3);
            tsBtnFolderAdd.Size = new System.Drawing.Size(50, 57);
            tsBtnFolderAdd.Text = "Ekle";
            tsBtnFolderAdd.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            tsBtnFolderAdd.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            tsBtnFolderAdd.Click += tsBtnFolderAdd_Click;
            // 
            // tsBtnFileAdd
            // 
            tsBtnFileAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsBtnFileAdd.Enabled = false;
            tsBtnFileAdd.Image = (System.Drawing.Image)resources.GetObject("tsBtnFileAdd.Image");
            tsBtnFileAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            tsBtnFileAdd.Name = "tsBtnFileAdd";
            tsBtnFileAdd.Padding = new System.Windows.Forms.Padding(3);
            tsBtnFileAdd.Size = new System.Drawing.Size(50, 57);
            tsBtnFileAdd.Text = "Dosya Ekle";
            tsBtnFileAdd.Click += tsBtnFileAdd_Click;
            // 
            // tsBtnBack
            // 
            tsBtnBack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsBtnBack.Enabled = false;
            tsBtnBack.Image = (System.Drawing.Image)resources.GetObject("tsBtnBack.Image");
            tsBtnBack.ImageTransparentColor = System.Drawing.Color.Magenta;
            tsBtnBack.Name = "tsBtnBack";
            tsBtnBack.Padding = new System.Windows.Forms.Padding(3);
            tsBtnBack.Size = new System.Drawing.Size(50, 57);
            tsBtnBack.Text = "Geri";
            tsBtnBack.Click += tsBtnBack_Click;
            // 
            // tsBtnRefresh
            // 
            tsBtnRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsBtnRefresh.Image = (System.Drawing.Image)resources.GetObject("tsBtnRefresh.Image");
            tsBtnRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            tsBtnRefresh.Name = "tsBtnRefresh";
            tsBtnRefresh.Padding = new System.Windows.Forms.Padding(3);
            tsBtnRefresh.Size = new System.Drawing.Size(50, 57);
            tsBtnRefresh.Text = "Yenile";
            tsBtnRefresh.ToolTipText = "Yenile";
            tsBtnRefresh.Click += tsBtnRefresh_Click;
            // 
            // tsBtnDropDownSettings
            // 
            tsBtnDropDownSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsBtnDropDownSettings.DropDown = ctxTsMenu;
            tsBtnDropDownSettings.Image = (System.Drawing.Image)resources.GetObject("tsBtnDropDownSettings.Image");
            tsBtnDropDownSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
            tsBtnDropDownSettings.Name = "tsBtnDropDownSettings";
            tsBtnDropDownSettings.ShowDropDownArrow = false;
            tsBtnDropDownSettings.Size = new System.Drawing.Size(44, 57);
            tsBtnDropDownSettings.Text = "Ayarlar";
            // 
            // ctxTsMenu
            // 
            ctxTsMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
            ctxTsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { ctxMenuGeneralSettings, ctxMenuLogout });
            ctxTsMenu.Name = "ctxTsBtnSetting";
            ctxTsMenu.OwnerItem = tsBtnDropDownSettings;
            ctxTsMenu.Size = new System.Drawing.Size(207, 56);
            // 
            // ctxMenuGeneralSettings
            // 
            ctxMenuGeneralSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold);
            ctxMenuGeneralSettings.Image = (System.Drawing.Image)resources.GetObject("ctxMenuGeneralSettings.Image");
            ctxMenuGeneralSettings.Name = "ctxMenuGeneralSettings";
            ctxMenuGeneralSettings.Size = new System.Drawing.Size(206, 26);
            ctxMenuGeneralSettings.Text = "Genel Ayarlar";
            ctxMenuGeneralSettings.Click += ctxMenuGeneralSettings_Click;
            // 
            // ctxMenuLogout
            // 
            ctxMenuLogout.Enabled = false;
            ctxMenuLogout.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold);
            ctxMenuLogout.Image = (System.Drawing.Image)resources.GetObject("ctxMenuLogout.Image");
            ctxMenuLogout.Name = "ctxMenuLogout";
            ctxMenuLogout.Size = new System.Drawing.Size(206, 26);
            ctxMenuLogout.Text = "Çıkış";
            ctxMenuLogout.Click += ctxMenuLogout_Click;
            // 
            // panel1
            // 
            panel1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            panel1.BackColor = System.Drawing.Color.White;
            panel1.Controls.Add(lbl_TrashLastDateTitle);
            panel1.Controls.Add(lbl_TrashLastDate);
            panel1.Controls.Add(lbl_LastBackup);
            panel1.Controls.Add(lbl_LastBackupTitle);
            panel1.Controls.Add(lbl_DirSize);
            panel1.Controls.Add(lbl_DirSizeTitle);
            panel1.Controls.Add(lbl_DirPath);
            panel1.Controls.Add(lbl_DirPathTitle);
            panel1.Controls.Add(lbl_DirName);
            panel1.Controls.Add(lbl_DirNameTitle);
            panel1.Location = new System.Drawing.Point(992, 92);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(387, 371);
            panel1.TabIndex = 12;
            // 
            // lbl_TrashLastDateTitle
            // 
            lbl_TrashLastDateTitle.AutoSize = true;
            lbl_TrashLastDateTitle.Location = new System.Drawing.Point(3, 103);
            lbl_TrashLastDateTitle.Name = "lbl_TrashLastDateTitle";
            lbl_TrashLastDateTitle.Size = new System.Drawing.Size(91, 16);
            lbl_TrashLastDateTitle.TabIndex = 8;
            lbl_TrashLastDateTitle.Text = "Silinme Tarihi:";
            lbl_TrashLastDateTitle.Visible = false;
            // 
            // lbl_TrashLastDate
            // 
            lbl_TrashLastDate.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            lbl_TrashLastDate.ForeColor = System.Drawing.Color.Black;
            lbl_TrashLastDate.Location = new System.Drawing.Point(104, 103);
            lbl_TrashLastDate.Name = "lbl_TrashLastDate";
            lbl_TrashLastDate.Size = new System.Drawing.Size(274, 20);
            lbl_TrashLastDate.TabIndex = 7;
            lbl_TrashLastDate.Text = "***********";
            lbl_TrashLastDate.Visible = false;
            // 
            // lbl_LastBackup
            // 
            lbl_LastBackup.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            lbl_LastBackup.ForeColor = System.Drawing.Color.RoyalBlue;
            lbl_LastBackup.Location = new System.Drawing.Point(118, 81);
            lbl_LastBackup.Name = "lbl_LastBackup";
            lbl_LastBackup.Size = new System.Drawing.Size(274, 20);
            lbl_LastBackup.TabIndex = 7;
            lbl_LastBackup.Text = "***********";
            // 
            // lbl_LastBackupTitle
            // 
            lbl_LastBackupTitle.AutoSize = true;
            lbl_LastBackupTitle.Location = new System.Drawing.Point(3, 81);
            lbl_LastBackupTitle.Name = "lbl_LastBackupTitle";
            lbl_LastBackupTitle.Size = new System.Drawing.Size(110, 16);
            lbl_LastBackupTitle.TabIndex = 6;
            lbl_LastBackupTitle.Text = "Son Yedekleme :";
            // 
            // lbl_DirSize
            // 
            lbl_DirSize.AutoEllipsis = true;
            lbl_DirSize.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            lbl_DirSize.Location = new System.Drawing.Point(54, 55);
            lbl_DirSize.Name = "lbl_DirSize";
            lbl_DirSize.Size = new System.Drawing.Size(333, 20);
            lbl_DirSize.TabIndex = 5;
            lbl_DirSize.Text = "***********";
            // 
            // lbl_DirSizeTitle
            // 
            lbl_DirSizeTitle.AutoEllipsis = true;
            lbl_DirSizeTitle.AutoSize = true;
            lbl_DirSizeTitle.Location = new System.Drawing.Point(3, 55);
            lbl_DirSizeTitle.Name = "lbl_DirSizeTitle";
            lbl_DirSizeTitle.Size = new System.Drawing.Size(50, 16);
            lbl_DirSizeTitle.TabIndex = 4;
            lbl_DirSizeTitle.Text = "Boyut : ";
            // 
            // lbl_DirPath
            // 
            lbl_DirPath.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            lbl_DirPath.Location = new System.Drawing.Point(50, 30);
            lbl_DirPath.Name = "lbl_DirPath";
            lbl_DirPath.Size = new System.Drawing.Size(328, 25);
            lbl_DirPath.TabIndex = 3;
            lbl_DirPath.Text = "***********";
            // 
            // lbl_DirPathTitle
            // 
            lbl_DirPathTitle.AutoSize = true;
            lbl_DirPathTitle.Location = new System.Drawing.Point(3, 30);
            lbl_DirPathTitle.Name = "lbl_DirPathTitle";
            lbl_DirPathTitle.Size = new System.Drawing.Size(42, 16);
            lbl_DirPathTitle.TabIndex = 2;
            lbl_DirPathTitle.Text = "Dizin :";
            // 
            // lbl_DirName
            // 
            lbl_DirName.AutoEllipsis = true;
            lbl_DirName.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            lbl_DirName.Location = new System.Drawing.Point(37, 7);
            lbl_DirName.Name = "lbl_DirName";
            lbl_DirName.Size = new System.Drawing.Size(355, 23);
            lbl_DirName.TabIndex = 1;
            lbl_DirName.Text = "***********";
            // 
            // lbl_DirNameTitle
            // 
            lbl_DirNameTitle.AutoSize = true;
            lbl_DirNameTitle.Location = new System.Drawing.Point(3, 7);
            lbl_DirNameTitle.Name = "lbl_DirNameTitle";
            lbl_DirNameTitle.Size = new System.Drawing.Size(33, 16);
            lbl_DirNameTitle.TabIndex = 0;
            lbl_DirNameTitle.Text = "Adı :";
            // 
            // progressFtpBackup
            // 
            progressFtpBackup.BackColor = System.Drawing.Color.Gainsboro;
            progressFtpBackup.Location = new System.Drawing.Point(0, 478);
            progressFtpBackup.Name = "progressFtpBackup";
            progressFtpBackup.Size = new System.Drawing.Size(1376, 23);
            progressFtpBackup.TabIndex = 13;
            // 
            // lblproc1
            // 
            lblproc1.AutoEllipsis = true;
            lblproc1.Location = new System.Drawing.Point(0, 505);
            lblproc1.Name = "lblproc1";
            lblproc1.Size = new System.Drawing.Size(1376, 17);
            lblproc1.TabIndex = 14;
            lblproc1.Text = "/__________ --> /__________";
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Controls.Add(tabPage3);
            tabControl1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            tabControl1.ItemSize = new System.Drawing.Size(74, 25);
            tabControl1.Location = new System.Drawing.Point(0, 68);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(986, 394);
            tabControl1.TabIndex = 15;
            tabControl1.SelectedIndexChanged += tabControl1_SelectedIndexChanged;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(listViewFolders);
            tabPage1.Location = new System.Drawing.Point(4, 29);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new System.Windows.Forms.Padding(3);
            tabPage1.Size = new System.Drawing.Size(978, 361);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "Liste";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // listViewFolders
            // 
            listViewFolders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { columnFolderName, columnFolderPath, columnBackup, columnBackupDate });
            listViewFolders.ContextMenuStrip = listItemCtxMenu;
            listViewFolders.FullRowSelect = true;
            listViewFolders.GridLines = true;
            listViewFolders.HideSelection = false;
            listViewFolders.LargeImageList = imgListFolder;
            listViewFolders.Location = new System.Drawing.Point(0, 0);
            listViewFolders.Name = "listViewFolders";
            listViewFolders.ShowItemToolTips = true;
            listViewFolders.Size = new System.Drawing.Size(989, 372);
            listViewFolders.SmallImageList = imgListFolder;
            listViewFolders.TabIndex = 0;
            listViewFolders.UseCompatibleStateImageBehavior = false;
            listViewFolders.SelectedIndexChanged += listViewFolders_SelectedIndexChanged;
            listViewFolders.MouseDoubleClick += listViewFolders_MouseDoubleClick;
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(listViewFolderTrash);
            tabPage2.Location = new System.Drawing.Point(4, 29);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new System.Windows.Forms.Padding(3);
            tabPage2.Size = new System.Drawing.Size(978, 361);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "Çöp Kutusu";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // listViewFolderTrash
            // 
            listViewFolderTrash.ContextMenuStrip = listTrashCtxMenu;
            listViewFolderTrash.HideSelection = false;
            listViewFolderTrash.LargeImageList = imgListFolder;
            listViewFolderTrash.Location = new System.Drawing.Point(0, 0);
            listViewFolderTrash.Name = "listViewFolderTrash";
            listViewFolderTrash.Size = new System.Drawing.Size(989, 369);
            listViewFolderTrash.SmallImageList = imgListFolder;
            listViewFolderTrash.TabIndex = 0;
            listViewFolderTrash.UseCompatibleStateImageBehavior = false;
            listViewFolderTrash.SelectedIndexChanged += listViewFolderTrash_SelectedIndexChanged;
            listViewFolderTrash.MouseDoubleClick += listViewFolderTrash_MouseDoubleClick;
            // 
            // listTrashCtxMenu
            // 
            listTrashCtxMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
            listTrashCtxMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { trashBtnRestoreAndDownload, trashBtnRestore, trashBtnDownload, trashBtnRemoveCompletely });
            listTrashCtxMenu.Name = "listTrashCtxMenu";
            listTrashCtxMenu.Size = new System.Drawing.Size(250, 108);
            listTrashCtxMenu.Opened += listTrashCtxMenu_Opened;
            // 
            // trashBtnRestoreAndDownload
            // 
            trashBtnRestoreAndDownload.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold);
            trashBtnRestoreAndDownload.Image = (System.Drawing.Image)resources.GetObject("trashBtnRestoreAndDownload.Image");
            trashBtnRestoreAndDownload.Name = "trashBtnRestoreAndDownload";
            trashBtnRestoreAndDownload.Size = new System.Drawing.Size(249, 26);
            trashBtnRestoreAndDownload.Text = "Geri Yükle ve İndir";
            trashBtnRestoreAndDownload.ToolTipText = "Orjinal yerine ve Ayarlardan Belirtilmiş yere kaydeder.";
            trashBtnRestoreAndDownload.Click += trashBtnRestoreAndDownload_Click;
            // 
            // trashBtnRestore
            // 
            trashBtnRestore.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold);
            trashBtnRestore.Image = (System.Drawing.Image)resources.GetObject("trashBtnRestore.Image");
            trashBtnRestore.Name = "trashBtnRestore";
            trashBtnRestore.Size = new System.Drawing.Size(249, 26);
            trashBtnRestore.Text = "Geri Yükle";
            trashBtnRestore.ToolTipText = "Orjinal yerine kaydeder.";
            trashBtnRestore.Click += trashBtnRestore_Click;
            // 
            // trashBtnDownload
            // 
            trashBtnDownload.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold);
            trashBtnDownload.Image = (System.Drawing.Image)resources.GetObject("trashBtnDownload.Image");
            trashBtnDownload.Name = "trashBtnDownload";
            trashBtnDownload.Size = new System.Drawing.Size(249, 26);
            trashBtnDownload.Text = "İndir";
            trashBtnDownload.ToolTipText = "Ayarlardan belirtilmiş yere kaydeder.";
            trashBtnDownload.Click += trashBtnDownload_Click;
            // 
            // trashBtnRemoveCompletely
            // 
            trashBtnRemoveCompletely.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold);
            trashBtnRemoveCompletely.Image = (System.Drawing.Image)resources.GetObject("trashBtnRemoveCompletely.Image");
            trashBtnRemoveCompletely.Name = "trashBtnRemoveCompletely";
            trashBtnRemoveCompletely.Size = new System.Drawing.Size(249, 26);
            trashBtnRemoveCompletely.Text = "Tamamen Kaldır";
            trashBtnRemoveCompletely.ToolTipText = "10 Gün Sonra Yedekler Dahil Tamamen Silinir!";
            trashBtnRemoveCompletely.Click += trashBtnRemoveCompletely_Click;
            // 
            // tabPage3
            // 
            tabPage3.Controls.Add(listViewActions);
            tabPage3.Location = new System.Drawing.Point(4, 29);
            tabPage3.Name = "tabPage3";
            tabPage3.Padding = new System.Windows.Forms.Padding(3);
            tabPage3.Size = new System.Drawing.Size(978, 361);
            tabPage3.TabIndex = 2;
            tabPage3.Text = "İşlem Kayıtları";
            tabPage3.UseVisualStyleBackColor = true;
            // 
            // listViewActions
            // 
            listViewActions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { clmIcon, clmType, clmContent, clmDate });
            listViewActions.HideSelection = false;
            listViewActions.Location = new System.Drawing.Point(0, 0);
            listViewActions.Name = "listViewActions";
            listViewActions.Size = new System.Drawing.Size(989, 369);
            listViewActions.SmallImageList = imageListActions;
            listViewActions.TabIndex = 0;
            listViewActions.UseCompatibleStateImageBehavior = false;
            listViewActions.View = System.Windows.Forms.View.Details;
            // 
            // clmIcon
            // 
            clmIcon.Text = "";
            clmIcon.Width = 40;
            // 
            // clmType
            // 
            clmType.Text = "Tip";
            clmType.Width = 100;
            // 
            // clmContent
            // 
            clmContent.Text = "Açıklama";
            clmContent.Width = 650;
            // 
            // clmDate
            // 
            clmDate.Text = "Tarih";
            clmDate.Width = 175;
            // 
            // imageListActions
            // 
            imageListActions.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imageListActions.ImageStream");
            imageListActions.TransparentColor = System.Drawing.Color.Transparent;
            imageListActions.Images.SetKeyName(0, "information.png");
            imageListActions.Images.SetKeyName(1, "download-new.png");
            imageListActions.Images.SetKeyName(2, "close.png");
            imageListActions.Images.SetKeyName(3, "checked.png");
            imageListActions.Images.SetKeyName(4, "warning.png");
            // 
            // lblproc2
            // 
            lblproc2.Location = new System.Drawing.Point(0, 522);
            lblproc2.Name = "lblproc2";
            lblproc2.Size = new System.Drawing.Size(1376, 17);
            lblproc2.TabIndex = 16;
            lblproc2.Text = "00 MB - 00 MB/s - --:--:--";
            // 
            // selectFile
            // 
            selectFile.FileName = "selectFile";
            // 
            // timer_MainControl
            // 
            timer_MainControl.Enabled = true;
            timer_MainControl.Interval = 5000;
            timer_MainControl.Tick += timer_MainControl_Tick;
            // 
            // lbl_loading
            // 
            lbl_loading.Font = new System.Drawing.Font("Arial", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lbl_loading.Location = new System.Drawing.Point(31, 583);
            lbl_loading.Name = "lbl_loading";
            lbl_loading.Size = new System.Drawing.Size(962, 20);
            lbl_loading.TabIndex = 18;
            lbl_loading.Text = "Dosyalar Taranıyor...";
            lbl_loading.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            lbl_loading.Visible = false;
            // 
            // pictureBox1
            // 
            pictureBox1.Image = (System.Drawing.Image)resources.GetObject("pictureBox1.Image");
            pictureBox1.Location = new System.Drawing.Point(0, 583);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(25, 20);
            pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            pictureBox1.TabIndex = 19;
            pictureBox1.TabStop = false;
            pictureBox1.Visible = false;
            // 
            // label1
            // 
            label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            label1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            label1.ForeColor = System.Drawing.Color.Black;
            label1.Location = new System.Drawing.Point(992, 68);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(384, 20);
            label1.TabIndex = 9;
            label1.Text = "Dosya Bilgileri";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbl_timerRemaining
            // 
            lbl_timerRemaining.Font = new System.Drawing.Font("Microsoft Sans Serif", 16.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lbl_timerRemaining.Location = new System.Drawing.Point(1079, 564);
            lbl_timerRemaining.Name = "lbl_timerRemaining";
            lbl_timerRemaining.Size = new System.Drawing.Size(300, 39);
            lbl_timerRemaining.TabIndex = 20;
            lbl_timerRemaining.Text = "00:00";
            lbl_timerRemaining.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lbl_timerRemaining.Visible = false;
            // 
            // CloudService
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.Gainsboro;
            ClientSize = new System.Drawing.Size(1379, 605);
            Controls.Add(lbl_timerRemaining);
            Controls.Add(label1);
            Controls.Add(pictureBox1);
            Controls.Add(lbl_loading);
            Controls.Add(lblproc2);
            Controls.Add(tabControl1);
            Controls.Add(lblproc1);
            Controls.Add(progressFtpBackup);
            Controls.Add(panel1);
            Controls.Add(toolStrip1);
            ForeColor = System.Drawing.SystemColors.ControlText;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "CloudService";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "SybeFen";
            FormClosing += Cloud_FormClosing;
            Load += CloudService_Load;
            Resize += Cloud_Resize;
            listItemCtxMenu.ResumeLayout(false);
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ctxTsMenu.ResumeLayout(false);
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            tabControl1.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            tabPage2.ResumeLayout(false);
            listTrashCtxMenu.ResumeLayout(false);
            tabPage3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
        }
    }
}

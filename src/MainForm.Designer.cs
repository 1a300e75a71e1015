namespace Obbelix.Device.PulsarEthernet
{
    partial class MainForm
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.deviceList = new System.Windows.Forms.ListView();
            this.chIpAddress = new System.Windows.Forms.ColumnHeader();
            this.chMacAdress = new System.Windows.Forms.ColumnHeader();
            this.chDeviceName = new System.Windows.Forms.ColumnHeader();
            this.chFirmware = new System.Windows.Forms.ColumnHeader();
            this.deviceListMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.deviceListImages = new System.Windows.Forms.ImageList(this.components);
            this.searchPanel = new System.Windows.Forms.Panel();
            this.searchLabel = new System.Windows.Forms.Label();
            this.searchPicture = new System.Windows.Forms.PictureBox();
            this.updateTimer = new System.Windows.Forms.Timer(this.components);
            this.deviceListMenu.SuspendLayout();
            this.searchPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.searchPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // deviceList
            // 
            this.deviceList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chIpAddress,
            this.chMacAdress,
            this.chDeviceName,
            this.chFirmware});
            this.deviceList.ContextMenuStrip = this.deviceListMenu;
            this.deviceList.Cursor = System.Windows.Forms.Cursors.Default;
            this.deviceList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.deviceList.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.deviceList.FullRowSelect = true;
            this.deviceList.GridLines = true;
            this.deviceList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.deviceList.Location = new System.Drawing.Point(0, 0);
            this.deviceList.MultiSelect = false;
            this.deviceList.Name = "deviceList";
            this.deviceList.ShowGroups = false;
            this.deviceList.Size = new System.Drawing.Size(524, 197);
            this.deviceList.SmallImageList = this.deviceListImages;
            this.deviceList.TabIndex = 0;
            this.deviceList.UseCompatibleStateImageBehavior = false;
            this.deviceList.View = System.Windows.Forms.View.Details;
            this.deviceList.DoubleClick += new System.EventHandler(this.deviceList_DoubleClick);
            this.deviceList.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
            // 
            // chIpAddress
            // 
            this.chIpAddress.Text = "IP адрес";
            this.chIpAddress.Width = 115;
            // 
            // chMacAdress
            // 
            this.chMacAdress.Text = "MAC адрес";
            this.chMacAdress.Width = 120;
            // 
            // chDeviceName
            // 
            this.chDeviceName.Text = "Имя устройства";
            this.chDeviceName.Width = 145;
            // 
            // chFirmware
            // 
            this.chFirmware.Text = "Прошивка";
            this.chFirmware.Width = 115;
            // 
            // deviceListMenu
            // 
            this.deviceListMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsUpdate});
            this.deviceListMenu.Name = "deviceListMenu";
            this.deviceListMenu.Size = new System.Drawing.Size(129, 26);
            // 
            // tsUpdate
            // 
            this.tsUpdate.Name = "tsUpdate";
            this.tsUpdate.Size = new System.Drawing.Size(128, 22);
            this.tsUpdate.Text = "Обновить";
            this.tsUpdate.Click += new System.EventHandler(this.tsUpdate_Click);
            // 
            // deviceListImages
            // 
            this.deviceListImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("deviceListImages.ImageStream")));
            this.deviceListImages.TransparentColor = System.Drawing.Color.Transparent;
            this.deviceListImages.Images.SetKeyName(0, "device");
            // 
            // searchPanel
            // 
            this.searchPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.searchPanel.Controls.Add(this.searchLabel);
            this.searchPanel.Controls.Add(this.searchPicture);
            this.searchPanel.Location = new System.Drawing.Point(444, 170);
            this.searchPanel.Name = "searchPanel";
            this.searchPanel.Size = new System.Drawing.Size(79, 26);
            this.searchPanel.TabIndex = 2;
            this.searchPanel.Visible = false;
            // 
            // searchLabel
            // 
            this.searchLabel.AutoSize = true;
            this.searchLabel.Location = new System.Drawing.Point(26, 7);
            this.searchLabel.Name = "searchLabel";
            this.searchLabel.Size = new System.Drawing.Size(48, 13);
            this.searchLabel.TabIndex = 3;
            this.searchLabel.Text = "Поиск...";
            // 
            // searchPicture
            // 
            this.searchPicture.Image = ((System.Drawing.Image)(resources.GetObject("searchPicture.Image")));
            this.searchPicture.Location = new System.Drawing.Point(3, 3);
            this.searchPicture.Name = "searchPicture";
            this.searchPicture.Size = new System.Drawing.Size(20, 20);
            this.searchPicture.TabIndex = 2;
            this.searchPicture.TabStop = false;
            // 
            // updateTimer
            // 
            this.updateTimer.Interval = 1000;
            this.updateTimer.Tick += new System.EventHandler(this.updateTimer_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(524, 197);
            this.Controls.Add(this.searchPanel);
            this.Controls.Add(this.deviceList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Менеджер сетевых устройств «Пульсар»";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
            this.deviceListMenu.ResumeLayout(false);
            this.searchPanel.ResumeLayout(false);
            this.searchPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.searchPicture)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView deviceList;
        private System.Windows.Forms.ColumnHeader chIpAddress;
        private System.Windows.Forms.ColumnHeader chMacAdress;
        private System.Windows.Forms.ColumnHeader chDeviceName;
        private System.Windows.Forms.ColumnHeader chFirmware;
        private System.Windows.Forms.Panel searchPanel;
        private System.Windows.Forms.Label searchLabel;
        private System.Windows.Forms.PictureBox searchPicture;
        private System.Windows.Forms.ContextMenuStrip deviceListMenu;
        private System.Windows.Forms.ToolStripMenuItem tsUpdate;
        private System.Windows.Forms.ImageList deviceListImages;
        private System.Windows.Forms.Timer updateTimer;
    }
}

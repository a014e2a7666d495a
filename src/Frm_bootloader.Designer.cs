namespace FenbeRel
{
    partial class Frm_bootloader
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Frm_bootloader));
            this.group_COM = new System.Windows.Forms.GroupBox();
            this.btn_RefreshCOMPorts = new System.Windows.Forms.Button();
            this.Combo_ComPorts = new System.Windows.Forms.ComboBox();
            this.lbl_ComPorts = new System.Windows.Forms.Label();
            this.group_HexFiles = new System.Windows.Forms.GroupBox();
            this.lbl_Hexfile_label = new System.Windows.Forms.Label();
            this.btn_BrowseApp = new System.Windows.Forms.Button();
            this.txt_FileName = new System.Windows.Forms.TextBox();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_Download = new System.Windows.Forms.Button();
            this.group_status = new System.Windows.Forms.GroupBox();
            this.Bar_LinesLeft = new System.Windows.Forms.ProgressBar();
            this.lbl_LineCount = new System.Windows.Forms.Label();
            this.lbl_LinesLeftlabel = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lbl_StatusLabel = new System.Windows.Forms.Label();
            this.tmrTimeout = new System.Windows.Forms.Timer(this.components);
            this.PICT_Title = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.Refresh_Timer = new System.Windows.Forms.Timer(this.components);
            this.group_COM.SuspendLayout();
            this.group_HexFiles.SuspendLayout();
            this.group_status.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PICT_Title)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // group_COM
            // 
            this.group_COM.Controls.Add(this.btn_RefreshCOMPorts);
            this.group_COM.Controls.Add(this.Combo_ComPorts);
            this.group_COM.Controls.Add(this.lbl_ComPorts);
            this.group_COM.ForeColor = System.Drawing.Color.White;
            this.group_COM.Location = new System.Drawing.Point(16, 88);
            this.group_COM.Name = "group_COM";
            this.group_COM.Size = new System.Drawing.Size(377, 90);
            this.group_COM.TabIndex = 1;
            this.group_COM.TabStop = false;
            this.group_COM.Text = "Com Ports";
            // 
            // btn_RefreshCOMPorts
            // 
            this.btn_RefreshCOMPorts.BackColor = System.Drawing.Color.FromArgb(43, 49, 55);
            this.btn_RefreshCOMPorts.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_RefreshCOMPorts.Location = new System.Drawing.Point(189, 38);
            this.btn_RefreshCOMPorts.Name = "btn_RefreshCOMPorts";
            this.btn_RefreshCOMPorts.Size = new System.Drawing.Size(150, 30);
            this.btn_RefreshCOMPorts.TabIndex = 3;
            this.btn_RefreshCOMPorts.Text = "&Refresh COM Ports";
            this.btn_RefreshCOMPorts.UseVisualStyleBackColor = false;
            this.btn_RefreshCOMPorts.Click += new System.EventHandler(this.btnRefreshCOMPorts_Click);
            // 
            // Combo_ComPorts
            // 
            this.Combo_ComPorts.BackColor = System.Drawing.Color.FromArgb(245, 219, 149);
            this.Combo_ComPorts.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Combo_ComPorts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Combo_ComPorts.FormattingEnabled = true;
            this.Combo_ComPorts.Location = new System.Drawing.Point(26, 44);
            this.Combo_ComPorts.Name = "Combo_ComPorts";
            this.Combo_ComPorts.Size = new System.Drawing.Size(128, 21);
            this.Combo_ComPorts.Sorted = true;
            this.Combo_ComPorts.TabIndex = 1;
            // 
            // lbl_ComPorts
            // 
            this.lbl_ComPorts.AutoSize = true;
            this.lbl_ComPorts.Location = new System.Drawing.Point(36, 27);
            this.lbl_ComPorts.Name = "lbl_ComPorts";
            this.lbl_ComPorts.Size = new System.Drawing.Size(100, 13);
            this.lbl_ComPorts.TabIndex = 0;
            this.lbl_ComPorts.Text = "Com Port Selection:";
            // 
            // group_HexFiles
            // 
            this.group_HexFiles.Controls.Add(this.lbl_Hexfile_label);
            this.group_HexFiles.Controls.Add(this.btn_BrowseApp);
            this.group_HexFiles.Controls.Add(this.txt_FileName);
            this.group_HexFiles.ForeColor = System.Drawing.Color.White;
            this.group_HexFiles.Location = new System.Drawing.Point(16, 194);
            this.group_HexFiles.MinimumSize = new System.Drawing.Size(683, 60);
            this.group_HexFiles.Name = "group_HexFiles";
            this.group_HexFiles.Size = new System.Drawing.Size(692, 60);
            this.group_HexFiles.TabIndex = 26;
            this.group_HexFiles.TabStop = false;
            this.group_HexFiles.Text = "HEX Files";
            // 
            // lbl_Hexfile_label
            // 
            this.lbl_Hexfile_label.AutoSize = true;
            this.lbl_Hexfile_label.Location = new System.Drawing.Point(24, 24);
            this.lbl_Hexfile_label.Name = "lbl_Hexfile_label";
            this.lbl_Hexfile_label.Size = new System.Drawing.Size(45, 13);
            this.lbl_Hexfile_label.TabIndex = 32;
            this.lbl_Hexfile_label.Text = "HexFile:";
            // 
            // btn_BrowseApp
            // 
            this.btn_BrowseApp.BackColor = System.Drawing.Color.FromArgb(43, 49, 55);
            this.btn_BrowseApp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_BrowseApp.Location = new System.Drawing.Point(569, 19);
            this.btn_BrowseApp.Name = "btn_BrowseApp";
            this.btn_BrowseApp.Size = new System.Drawing.Size(112, 30);
            this.btn_BrowseApp.TabIndex = 2;
            this.btn_BrowseApp.Tag = "";
            this.btn_BrowseApp.Text = "&Browse";
            this.btn_BrowseApp.UseVisualStyleBackColor = false;
            this.btn_BrowseApp.Click += new System.EventHandler(this.btn_BrowseApp_Click);
            // 
            // txt_FileName
            // 
            this.txt_FileName.BackColor = System.Drawing.Color.FromArgb(245, 219, 149);
            this.txt_FileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.txt_FileName.Location = new System.Drawing.Point(112, 19);
            this.txt_FileName.MinimumSize = new System.Drawing.Size(380, 30);
            this.txt_FileName.Name = "txt_FileName";
            this.txt_FileName.ReadOnly = true;
            this.txt_FileName.Size = new System.Drawing.Size(436, 23);
            this.txt_FileName.TabIndex = 1;
            // 
            // btn_cancel
            // 
            this.btn_cancel.BackColor = System.Drawing.Color.FromArgb(43, 49, 55);
            this.btn_cancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_cancel.Enabled = false;
            this.btn_cancel.ForeColor = System.Drawing.Color.White;
            this.btn_cancel.Location = new System.Drawing.Point(505, 269);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(203, 50);
            this.btn_cancel.TabIndex = 28;
            this.btn_cancel.Text = "&Cancel";
            this.btn_cancel.UseVisualStyleBackColor = false;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // btn_Download
            // 
            this.btn_Download.BackColor = System.Drawing.Color.FromArgb(43, 49, 55);
            this.btn_Download.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Download.ForeColor = System.Drawing.Color.White;
            this.btn_Download.Location = new System.Drawing.Point(16, 270);
            this.btn_Download.Name = "btn_Download";
            this.btn_Download.Size = new System.Drawing.Size(203, 50);
            this.btn_Download.TabIndex = 29;
            this.btn_Download.Text = "&Upload software";
            this.btn_Download.UseVisualStyleBackColor = false;
            this.btn_Download.Click += new System.EventHandler(this.btn_Download_Click);
            // 
            // group_status
            // 
            this.group_status.Controls.Add(this.Bar_LinesLeft);
            this.group_status.Controls.Add(this.lbl_LineCount);
            this.group_status.Controls.Add(this.lbl_LinesLeftlabel);
            this.group_status.Controls.Add(this.lblStatus);
            this.group_status.Controls.Add(this.lbl_StatusLabel);
            this.group_status.ForeColor = System.Drawing.Color.White;
            this.group_status.Location = new System.Drawing.Point(16, 323);
            this.group_status.Name = "group_status";
            this.group_status.Size = new System.Drawing.Size(692, 39);
            this.group_status.TabIndex = 30;
            this.group_status.TabStop = false;
            this.group_status.Visible = false;
            // 
            // Bar_LinesLeft
            // 
            this.Bar_LinesLeft.BackColor = System.Drawing.Color.FromArgb(245, 219, 149);
            this.Bar_LinesLeft.ForeColor = System.Drawing.Color.White;
            this.Bar_LinesLeft.Location = new System.Drawing.Point(568, 11);
            this.Bar_LinesLeft.Name = "Bar_LinesLeft";
            this.Bar_LinesLeft.Size = new System.Drawing.Size(112, 22);
            this.Bar_LinesLeft.TabIndex = 4;
            // 
            // lbl_LineCount
            // 
            this.lbl_LineCount.AutoSize = true;
            this.lbl_LineCount.Location = new System.Drawing.Point(515, 16);
            this.lbl_LineCount.Name = "lbl_LineCount";
            this.lbl_LineCount.Size = new System.Drawing.Size(13, 13);
            this.lbl_LineCount.TabIndex = 3;
            this.lbl_LineCount.Text = "0";
            // 
            // lbl_LinesLeftlabel
            // 
            this.lbl_LinesLeftlabel.AutoSize = true;
            this.lbl_LinesLeftlabel.Location = new System.Drawing.Point(342, 16);
            this.lbl_LinesLeftlabel.Name = "lbl_LinesLeftlabel";
            this.lbl_LinesLeftlabel.Size = new System.Drawing.Size(88, 13);
            this.lbl_LinesLeftlabel.TabIndex = 2;
            this.lbl_LinesLeftlabel.Text = "Lines Remaining:";
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(54, 16);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(24, 13);
            this.lblStatus.TabIndex = 1;
            this.lblStatus.Text = "Idle";
            // 
            // lbl_StatusLabel
            // 
            this.lbl_StatusLabel.AutoSize = true;
            this.lbl_StatusLabel.Location = new System.Drawing.Point(9, 16);
            this.lbl_StatusLabel.Name = "lbl_StatusLabel";
            this.lbl_StatusLabel.Size = new System.Drawing.Size(40, 13);
            this.lbl_StatusLabel.TabIndex = 0;
            this.lbl_StatusLabel.Text = "Status:";
            // 
            // tmrTimeout
            // 
            this.tmrTimeout.Interval = 5000;
            this.tmrTimeout.Tick += new System.EventHandler(this.tmrTimeout_Tick);
            // 
            // PICT_Title
            // 
            this.PICT_Title.Image = ((System.Drawing.Image)(resources.GetObject("PICT_Title.Image")));
            this.PICT_Title.Location = new System.Drawing.Point(-2, -2);
            this.PICT_Title.Name = "PICT_Title";
            this.PICT_Title.Size = new System.Drawing.Size(721, 78);
            this.PICT_Title.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.PICT_Title.TabIndex = 31;
            this.PICT_Title.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox1.Location = new System.Drawing.Point(534, 102);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(160, 54);
            this.pictureBox1.TabIndex = 32;
            this.pictureBox1.TabStop = false;
            // 
            // Refresh_Timer
            // 
            this.Refresh_Timer.Enabled = true;
            this.Refresh_Timer.Interval = 1000;
            this.Refresh_Timer.Tick += new System.EventHandler(this.Refresh_Timer_Tick);
            // 
            // Frm_bootloader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(43, 49, 55);
            this.CancelButton = this.btn_cancel;
            this.ClientSize = new System.Drawing.Size(717, 374);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.PICT_Title);
            this.Controls.Add(this.group_status);
            this.Controls.Add(this.btn_Download);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.group_HexFiles);
            this.Controls.Add(this.group_COM);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Frm_bootloader";
            this.Text = "SysaRen --- Software Uploader";
            this.Load += new System.EventHandler(this.Frm_bootloader_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Frm_bootloader_FormClosed);
            this.group_COM.ResumeLayout(false);
            this.group_COM.PerformLayout();
            this.group_HexFiles.ResumeLayout(false);
            this.group_HexFiles.PerformLayout();
            this.group_status.ResumeLayout(false);
            this.group_status.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PICT_Title)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox group_COM;
        private System.Windows.Forms.Button btn_RefreshCOMPorts;
        private System.Windows.Forms.ComboBox Combo_ComPorts;
        private System.Windows.Forms.Label lbl_ComPorts;
        private System.Windows.Forms.GroupBox group_HexFiles;
        private System.Windows.Forms.Button btn_BrowseApp;
        private System.Windows.Forms.TextBox txt_FileName;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btn_Download;
        private System.Windows.Forms.GroupBox group_status;
        private System.Windows.Forms.Label lbl_LineCount;
        private System.Windows.Forms.Label lbl_LinesLeftlabel;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lbl_StatusLabel;
        private System.Windows.Forms.Label lbl_Hexfile_label;
        public System.Windows.Forms.Timer tmrTimeout;
        private System.Windows.Forms.ProgressBar Bar_LinesLeft;
        private System.Windows.Forms.PictureBox PICT_Title;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Timer Refresh_Timer;
    }
}

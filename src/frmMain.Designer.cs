namespace All_Mail_Backup_V2
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.grpSource = new System.Windows.Forms.GroupBox();
            this.lblSourceClient = new System.Windows.Forms.Label();
            this.cmbSourceClient = new System.Windows.Forms.ComboBox();
            this.lblSourceEmail = new System.Windows.Forms.Label();
            this.txtSourceEmail = new System.Windows.Forms.TextBox();
            this.lblSourcePassword = new System.Windows.Forms.Label();
            this.txtSourcePassword = new System.Windows.Forms.TextBox();
            this.lblSourceServer = new System.Windows.Forms.Label();
            this.txtSourceServer = new System.Windows.Forms.TextBox();
            this.lblSourcePort = new System.Windows.Forms.Label();
            this.txtSourcePort = new System.Windows.Forms.TextBox();
            this.btnLogin = new System.Windows.Forms.Button();
            this.lblFolders = new System.Windows.Forms.Label();
            this.tvFolders = new System.Windows.Forms.TreeView();
            this.grpSaving = new System.Windows.Forms.GroupBox();
            this.lblSavingOption = new System.Windows.Forms.Label();
            this.cmbSavingOption = new System.Windows.Forms.ComboBox();
            this.lblDestination = new System.Windows.Forms.Label();
            this.txtDestination = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lblFileNaming = new System.Windows.Forms.Label();
            this.cmbFileNaming = new System.Windows.Forms.ComboBox();
            this.lblPdfOption = new System.Windows.Forms.Label();
            this.cmbPdfOption = new System.Windows.Forms.ComboBox();
            this.lblAttachmentsOption = new System.Windows.Forms.Label();
            this.cmbAttachmentsOption = new System.Windows.Forms.ComboBox();
            this.lblBackupEmail = new System.Windows.Forms.Label();
            this.txtBackupEmail = new System.Windows.Forms.TextBox();
            this.lblBackupPassword = new System.Windows.Forms.Label();
            this.txtBackupPassword = new System.Windows.Forms.TextBox();
            this.lblBackupServer = new System.Windows.Forms.Label();
            this.txtBackupServer = new System.Windows.Forms.TextBox();
            this.lblBackupPort = new System.Windows.Forms.Label();
            this.txtBackupPort = new System.Windows.Forms.TextBox();
            this.chkSaveDefFolder = new System.Windows.Forms.CheckBox();
            this.grpFilters = new System.Windows.Forms.GroupBox();
            this.chkDateFilter = new System.Windows.Forms.CheckBox();
            this.dtpFromDate = new System.Windows.Forms.DateTimePicker();
            this.lblToDate = new System.Windows.Forms.Label();
            this.dtpToDate = new System.Windows.Forms.DateTimePicker();
            this.chkFromFilter = new System.Windows.Forms.CheckBox();
            this.txtFromFilter = new System.Windows.Forms.TextBox();
            this.chkToFilter = new System.Windows.Forms.CheckBox();
            this.txtToFilter = new System.Windows.Forms.TextBox();
            this.chkSubjectFilter = new System.Windows.Forms.CheckBox();
            this.txtSubjectFilter = new System.Windows.Forms.TextBox();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.statusLabel = new System.Windows.Forms.Label();
            this.grpSource.SuspendLayout();
            this.grpSaving.SuspendLayout();
            this.grpFilters.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpSource
            // 
            this.grpSource.Controls.Add(this.lblSourceClient);
            this.grpSource.Controls.Add(this.cmbSourceClient);
            this.grpSource.Controls.Add(this.lblSourceEmail);
            this.grpSource.Controls.Add(this.txtSourceEmail);
            this.grpSource.Controls.Add(this.lblSourcePassword);
            this.grpSource.Controls.Add(this.txtSourcePassword);
            this.grpSource.Controls.Add(this.lblSourceServer);
            this.grpSource.Controls.Add(this.txtSourceServer);
            this.grpSource.Controls.Add(this.lblSourcePort);
            this.grpSource.Controls.Add(this.txtSourcePort);
            this.grpSource.Controls.Add(this.btnLogin);
            this.grpSource.Location = new System.Drawing.Point(12, 12);
            this.grpSource.Name = "grpSource";
            this.grpSource.Size = new System.Drawing.Size(340, 215);
            this.grpSource.Text = "Source account";
            // 
            // lblSourceClient
            // 
            this.lblSourceClient.Location = new System.Drawing.Point(10, 27);
            this.lblSourceClient.Name = "lblSourceClient";
            this.lblSourceClient.Size = new System.Drawing.Size(95, 20);
            this.lblSourceClient.Text = "Email client";
            // 
            // cmbSourceClient
            // 
            this.cmbSourceClient.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSourceClient.Location = new System.Drawing.Point(110, 24);
            this.cmbSourceClient.Name = "cmbSourceClient";
            this.cmbSourceClient.Size = new System.Drawing.Size(215, 21);
            this.cmbSourceClient.SelectedIndexChanged += new System.EventHandler(this.cmbSourceClient_SelectedIndexChanged);
            // 
            // lblSourceEmail
            // 
            this.lblSourceEmail.Location = new System.Drawing.Point(10, 57);
            this.lblSourceEmail.Name = "lblSourceEmail";
            this.lblSourceEmail.Size = new System.Drawing.Size(95, 20);
            this.lblSourceEmail.Text = "Email address";
            // 
            // txtSourceEmail
            // 
            this.txtSourceEmail.Location = new System.Drawing.Point(110, 54);
            this.txtSourceEmail.Name = "txtSourceEmail";
            this.txtSourceEmail.Size = new System.Drawing.Size(215, 20);
            // 
            // lblSourcePassword
            // 
            this.lblSourcePassword.Location = new System.Drawing.Point(10, 87);
            this.lblSourcePassword.Name = "lblSourcePassword";
            this.lblSourcePassword.Size = new System.Drawing.Size(95, 20);
            this.lblSourcePassword.Text = "Password";
            // 
            // txtSourcePassword
            // 
            this.txtSourcePassword.PasswordChar = '*';
            this.txtSourcePassword.Location = new System.Drawing.Point(110, 84);
            this.txtSourcePassword.Name = "txtSourcePassword";
            this.txtSourcePassword.Size = new System.Drawing.Size(215, 20);
            // 
            // lblSourceServer
            // 
            this.lblSourceServer.Location = new System.Drawing.Point(10, 117);
            this.lblSourceServer.Name = "lblSourceServer";
            this.lblSourceServer.Size = new System.Drawing.Size(95, 20);
            this.lblSourceServer.Text = "Server";
            // 
            // txtSourceServer
            // 
            this.txtSourceServer.Location = new System.Drawing.Point(110, 114);
            this.txtSourceServer.Name = "txtSourceServer";
            this.txtSourceServer.Size = new System.Drawing.Size(215, 20);
            // 
            // lblSourcePort
            // 
            this.lblSourcePort.Location = new System.Drawing.Point(10, 147);
            this.lblSourcePort.Name = "lblSourcePort";
            this.lblSourcePort.Size = new System.Drawing.Size(95, 20);
            this.lblSourcePort.Text = "Port";
            // 
            // txtSourcePort
            // 
            this.txtSourcePort.Location = new System.Drawing.Point(110, 144);
            this.txtSourcePort.Name = "txtSourcePort";
            this.txtSourcePort.Size = new System.Drawing.Size(80, 20);
            // 
            // btnLogin
            // 
            this.btnLogin.Location = new System.Drawing.Point(110, 176);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(100, 26);
            this.btnLogin.Text = "Login";
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // lblFolders
            // 
            this.lblFolders.Location = new System.Drawing.Point(12, 235);
            this.lblFolders.Name = "lblFolders";
            this.lblFolders.Size = new System.Drawing.Size(340, 20);
            this.lblFolders.Text = "Folders to back up";
            // 
            // tvFolders
            // 
            this.tvFolders.CheckBoxes = true;
            this.tvFolders.Location = new System.Drawing.Point(12, 258);
            this.tvFolders.Name = "tvFolders";
            this.tvFolders.Size = new System.Drawing.Size(340, 300);
            // 
            // grpSaving
            // 
            this.grpSaving.Controls.Add(this.lblSavingOption);
            this.grpSaving.Controls.Add(this.cmbSavingOption);
            this.grpSaving.Controls.Add(this.lblDestination);
            this.grpSaving.Controls.Add(this.txtDestination);
            this.grpSaving.Controls.Add(this.btnBrowse);
            this.grpSaving.Controls.Add(this.lblFileNaming);
            this.grpSaving.Controls.Add(this.cmbFileNaming);
            this.grpSaving.Controls.Add(this.lblPdfOption);
            this.grpSaving.Controls.Add(this.cmbPdfOption);
            this.grpSaving.Controls.Add(this.lblAttachmentsOption);
            this.grpSaving.Controls.Add(this.cmbAttachmentsOption);
            this.grpSaving.Controls.Add(this.lblBackupEmail);
            this.grpSaving.Controls.Add(this.txtBackupEmail);
            this.grpSaving.Controls.Add(this.lblBackupPassword);
            this.grpSaving.Controls.Add(this.txtBackupPassword);
            this.grpSaving.Controls.Add(this.lblBackupServer);
            this.grpSaving.Controls.Add(this.txtBackupServer);
            this.grpSaving.Controls.Add(this.lblBackupPort);
            this.grpSaving.Controls.Add(this.txtBackupPort);
            this.grpSaving.Controls.Add(this.chkSaveDefFolder);
            this.grpSaving.Location = new System.Drawing.Point(365, 12);
            this.grpSaving.Name = "grpSaving";
            this.grpSaving.Size = new System.Drawing.Size(520, 335);
            this.grpSaving.Text = "Saving option";
            // 
            // lblSavingOption
            // 
            this.lblSavingOption.Location = new System.Drawing.Point(10, 27);
            this.lblSavingOption.Name = "lblSavingOption";
            this.lblSavingOption.Size = new System.Drawing.Size(140, 20);
            this.lblSavingOption.Text = "Save as";
            // 
            // cmbSavingOption
            // 
            this.cmbSavingOption.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSavingOption.Location = new System.Drawing.Point(155, 24);
            this.cmbSavingOption.Name = "cmbSavingOption";
            this.cmbSavingOption.Size = new System.Drawing.Size(215, 21);
            this.cmbSavingOption.SelectedIndexChanged += new System.EventHandler(this.cmbSavingOption_SelectedIndexChanged);
            // 
            // lblDestination
            // 
            this.lblDestination.Location = new System.Drawing.Point(10, 57);
            this.lblDestination.Name = "lblDestination";
            this.lblDestination.Size = new System.Drawing.Size(140, 20);
            this.lblDestination.Text = "Destination folder";
            // 
            // txtDestination
            // 
            this.txtDestination.Location = new System.Drawing.Point(155, 54);
            this.txtDestination.Name = "txtDestination";
            this.txtDestination.Size = new System.Drawing.Size(260, 20);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(420, 52);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(85, 24);
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // lblFileNaming
            // 
            this.lblFileNaming.Location = new System.Drawing.Point(10, 87);
            this.lblFileNaming.Name = "lblFileNaming";
            this.lblFileNaming.Size = new System.Drawing.Size(140, 20);
            this.lblFileNaming.Text = "File naming";
            // 
            // cmbFileNaming
            // 
            this.cmbFileNaming.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFileNaming.Location = new System.Drawing.Point(155, 84);
            this.cmbFileNaming.Name = "cmbFileNaming";
            this.cmbFileNaming.Size = new System.Drawing.Size(260, 21);
            // 
            // lblPdfOption
            // 
            this.lblPdfOption.Location = new System.Drawing.Point(10, 117);
            this.lblPdfOption.Name = "lblPdfOption";
            this.lblPdfOption.Size = new System.Drawing.Size(140, 20);
            this.lblPdfOption.Text = "PDF files";
            // 
            // cmbPdfOption
            // 
            this.cmbPdfOption.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPdfOption.Items.AddRange(new object[] { "One PDF per message", "One PDF per folder" });
            this.cmbPdfOption.Location = new System.Drawing.Point(155, 114);
            this.cmbPdfOption.Name = "cmbPdfOption";
            this.cmbPdfOption.Size = new System.Drawing.Size(260, 21);
            // 
            // lblAttachmentsOption
            // 
            this.lblAttachmentsOption.Location = new System.Drawing.Point(10, 147);
            this.lblAttachmentsOption.Name = "lblAttachmentsOption";
            this.lblAttachmentsOption.Size = new System.Drawing.Size(140, 20);
            this.lblAttachmentsOption.Text = "PDF attachments";
            // 
            // cmbAttachmentsOption
            // 
            this.cmbAttachmentsOption.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAttachmentsOption.Items.AddRange(new object[] { "Embed them in the PDF", "Keep them as files", "Convert them to PDF", "Merge them into the PDF" });
            this.cmbAttachmentsOption.Location = new System.Drawing.Point(155, 144);
            this.cmbAttachmentsOption.Name = "cmbAttachmentsOption";
            this.cmbAttachmentsOption.Size = new System.Drawing.Size(260, 21);
            // 
            // lblBackupEmail
            // 
            this.lblBackupEmail.Location = new System.Drawing.Point(10, 182);
            this.lblBackupEmail.Name = "lblBackupEmail";
            this.lblBackupEmail.Size = new System.Drawing.Size(140, 20);
            this.lblBackupEmail.Text = "Backup address";
            // 
            // txtBackupEmail
            // 
            this.txtBackupEmail.Location = new System.Drawing.Point(155, 179);
            this.txtBackupEmail.Name = "txtBackupEmail";
            this.txtBackupEmail.Size = new System.Drawing.Size(260, 20);
            // 
            // lblBackupPassword
            // 
            this.lblBackupPassword.Location = new System.Drawing.Point(10, 212);
            this.lblBackupPassword.Name = "lblBackupPassword";
            this.lblBackupPassword.Size = new System.Drawing.Size(140, 20);
            this.lblBackupPassword.Text = "Backup password";
            // 
            // txtBackupPassword
            // 
            this.txtBackupPassword.PasswordChar = '*';
            this.txtBackupPassword.Location = new System.Drawing.Point(155, 209);
            this.txtBackupPassword.Name = "txtBackupPassword";
            this.txtBackupPassword.Size = new System.Drawing.Size(260, 20);
            // 
            // lblBackupServer
            // 
            this.lblBackupServer.Location = new System.Drawing.Point(10, 242);
            this.lblBackupServer.Name = "lblBackupServer";
            this.lblBackupServer.Size = new System.Drawing.Size(140, 20);
            this.lblBackupServer.Text = "Backup server";
            // 
            // txtBackupServer
            // 
            this.txtBackupServer.Location = new System.Drawing.Point(155, 239);
            this.txtBackupServer.Name = "txtBackupServer";
            this.txtBackupServer.Size = new System.Drawing.Size(260, 20);
            // 
            // lblBackupPort
            // 
            this.lblBackupPort.Location = new System.Drawing.Point(10, 272);
            this.lblBackupPort.Name = "lblBackupPort";
            this.lblBackupPort.Size = new System.Drawing.Size(140, 20);
            this.lblBackupPort.Text = "Backup port";
            // 
            // txtBackupPort
            // 
            this.txtBackupPort.Location = new System.Drawing.Point(155, 269);
            this.txtBackupPort.Name = "txtBackupPort";
            this.txtBackupPort.Size = new System.Drawing.Size(80, 20);
            // 
            // chkSaveDefFolder
            // 
            this.chkSaveDefFolder.Location = new System.Drawing.Point(155, 299);
            this.chkSaveDefFolder.Name = "chkSaveDefFolder";
            this.chkSaveDefFolder.Size = new System.Drawing.Size(300, 24);
            this.chkSaveDefFolder.Text = "Save messages in default folders";
            // 
            // grpFilters
            // 
            this.grpFilters.Controls.Add(this.chkDateFilter);
            this.grpFilters.Controls.Add(this.dtpFromDate);
            this.grpFilters.Controls.Add(this.lblToDate);
            this.grpFilters.Controls.Add(this.dtpToDate);
            this.grpFilters.Controls.Add(this.chkFromFilter);
            this.grpFilters.Controls.Add(this.txtFromFilter);
            this.grpFilters.Controls.Add(this.chkToFilter);
            this.grpFilters.Controls.Add(this.txtToFilter);
            this.grpFilters.Controls.Add(this.chkSubjectFilter);
            this.grpFilters.Controls.Add(this.txtSubjectFilter);
            this.grpFilters.Location = new System.Drawing.Point(365, 355);
            this.grpFilters.Name = "grpFilters";
            this.grpFilters.Size = new System.Drawing.Size(520, 150);
            this.grpFilters.Text = "Selective backup";
            // 
            // chkDateFilter
            // 
            this.chkDateFilter.Location = new System.Drawing.Point(10, 24);
            this.chkDateFilter.Name = "chkDateFilter";
            this.chkDateFilter.Size = new System.Drawing.Size(90, 24);
            this.chkDateFilter.Text = "Date from";
            // 
            // dtpFromDate
            // 
            this.dtpFromDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpFromDate.Location = new System.Drawing.Point(105, 25);
            this.dtpFromDate.Name = "dtpFromDate";
            this.dtpFromDate.Size = new System.Drawing.Size(170, 20);
            // 
            // lblToDate
            // 
            this.lblToDate.Location = new System.Drawing.Point(285, 28);
            this.lblToDate.Name = "lblToDate";
            this.lblToDate.Size = new System.Drawing.Size(30, 20);
            this.lblToDate.Text = "to";
            // 
            // dtpToDate
            // 
            this.dtpToDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpToDate.Location = new System.Drawing.Point(320, 25);
            this.dtpToDate.Name = "dtpToDate";
            this.dtpToDate.Size = new System.Drawing.Size(170, 20);
            // 
            // chkFromFilter
            // 
            this.chkFromFilter.Location = new System.Drawing.Point(10, 54);
            this.chkFromFilter.Name = "chkFromFilter";
            this.chkFromFilter.Size = new System.Drawing.Size(90, 24);
            this.chkFromFilter.Text = "From";
            // 
            // txtFromFilter
            // 
            this.txtFromFilter.Location = new System.Drawing.Point(105, 55);
            this.txtFromFilter.Name = "txtFromFilter";
            this.txtFromFilter.Size = new System.Drawing.Size(385, 20);
            // 
            // chkToFilter
            // 
            this.chkToFilter.Location = new System.Drawing.Point(10, 84);
            this.chkToFilter.Name = "chkToFilter";
            this.chkToFilter.Size = new System.Drawing.Size(90, 24);
            this.chkToFilter.Text = "To";
            // 
            // txtToFilter
            // 
            this.txtToFilter.Location = new System.Drawing.Point(105, 85);
            this.txtToFilter.Name = "txtToFilter";
            this.txtToFilter.Size = new System.Drawing.Size(385, 20);
            // 
            // chkSubjectFilter
            // 
            this.chkSubjectFilter.Location = new System.Drawing.Point(10, 114);
            this.chkSubjectFilter.Name = "chkSubjectFilter";
            this.chkSubjectFilter.Size = new System.Drawing.Size(90, 24);
            this.chkSubjectFilter.Text = "Subject";
            // 
            // txtSubjectFilter
            // 
            this.txtSubjectFilter.Location = new System.Drawing.Point(105, 115);
            this.txtSubjectFilter.Name = "txtSubjectFilter";
            this.txtSubjectFilter.Size = new System.Drawing.Size(385, 20);
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(365, 515);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(100, 30);
            this.btnStart.Text = "Start";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(475, 515);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(100, 30);
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = false;
            this.statusLabel.Location = new System.Drawing.Point(12, 570);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(873, 20);
            this.statusLabel.Text = "Log in to the source account.";
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(897, 600);
            this.Controls.Add(this.grpSource);
            this.Controls.Add(this.lblFolders);
            this.Controls.Add(this.tvFolders);
            this.Controls.Add(this.grpSaving);
            this.Controls.Add(this.grpFilters);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.statusLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.grpSource.ResumeLayout(false);
            this.grpSource.PerformLayout();
            this.grpSaving.ResumeLayout(false);
            this.grpSaving.PerformLayout();
            this.grpFilters.ResumeLayout(false);
            this.grpFilters.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox grpSource;
        private System.Windows.Forms.Label lblSourceClient;
        private System.Windows.Forms.ComboBox cmbSourceClient;
        private System.Windows.Forms.Label lblSourceEmail;
        private System.Windows.Forms.TextBox txtSourceEmail;
        private System.Windows.Forms.Label lblSourcePassword;
        private System.Windows.Forms.TextBox txtSourcePassword;
        private System.Windows.Forms.Label lblSourceServer;
        private System.Windows.Forms.TextBox txtSourceServer;
        private System.Windows.Forms.Label lblSourcePort;
        private System.Windows.Forms.TextBox txtSourcePort;
        private System.Windows.Forms.Button btnLogin;
        private System.Windows.Forms.Label lblFolders;
        public System.Windows.Forms.TreeView tvFolders;
        private System.Windows.Forms.GroupBox grpSaving;
        private System.Windows.Forms.Label lblSavingOption;
        private System.Windows.Forms.ComboBox cmbSavingOption;
        private System.Windows.Forms.Label lblDestination;
        private System.Windows.Forms.TextBox txtDestination;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Label lblFileNaming;
        private System.Windows.Forms.ComboBox cmbFileNaming;
        private System.Windows.Forms.Label lblPdfOption;
        private System.Windows.Forms.ComboBox cmbPdfOption;
        private System.Windows.Forms.Label lblAttachmentsOption;
        private System.Windows.Forms.ComboBox cmbAttachmentsOption;
        private System.Windows.Forms.Label lblBackupEmail;
        private System.Windows.Forms.TextBox txtBackupEmail;
        private System.Windows.Forms.Label lblBackupPassword;
        private System.Windows.Forms.TextBox txtBackupPassword;
        private System.Windows.Forms.Label lblBackupServer;
        private System.Windows.Forms.TextBox txtBackupServer;
        private System.Windows.Forms.Label lblBackupPort;
        private System.Windows.Forms.TextBox txtBackupPort;
        private System.Windows.Forms.CheckBox chkSaveDefFolder;
        private System.Windows.Forms.GroupBox grpFilters;
        private System.Windows.Forms.CheckBox chkDateFilter;
        private System.Windows.Forms.DateTimePicker dtpFromDate;
        private System.Windows.Forms.Label lblToDate;
        private System.Windows.Forms.DateTimePicker dtpToDate;
        private System.Windows.Forms.CheckBox chkFromFilter;
        private System.Windows.Forms.TextBox txtFromFilter;
        private System.Windows.Forms.CheckBox chkToFilter;
        private System.Windows.Forms.TextBox txtToFilter;
        private System.Windows.Forms.CheckBox chkSubjectFilter;
        private System.Windows.Forms.TextBox txtSubjectFilter;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
        public System.Windows.Forms.Label statusLabel;
    }
}

/*
 * Dialog that announces an available update. The constructor builds the controls, takes the latest
 * upgrade and the upgrade list from the BoVersionningMgr, and fills the release notes and version
 * labels. It then reads the stored user versions to count the days left before expiry. That count
 * sets the caption and makes the cancel button either "Exit" with Abort, once expired, or "Later"
 * with Cancel. RTF release notes arrive as a stream backed by a temporary file, and FormClosing
 * closes the stream and deletes that file's folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using SoftwareUpgrade.BusinessObject.Logging;
using SoftwareUpgrade.BusinessObject.Upgrade;
using SoftwareUpgrade.BusinessObject.Versionning;

using SoftwareUpgrade.Models;

namespace SoftwareUpgrade.GraphicalObject.FrmDlg
{
    class FrmVersionningInfo : Form
    {
        private BoVersionningUpgradeBase _lastVersion;
        private List<BoVersionningUpgradeBase> _lstUpgradeToDownload;
        private BoVersionningMgr _versionMgr;
        private BoVersionningParamsMgr _paramsMgr;
        /// <summary>
        /// Zero or below means the time to update has run out.
        /// </summary>
        private int remainingDays;
        /// <summary>
        /// Set by either button's Click so FormClosing can tell a button press from any other way
        /// the dialog was closed.
        /// </summary>
        private bool btnCancel_Ok_Clicked;
        private BoVersionningFilesDownloader _webFilesDownloader;
        /// <summary>
        /// Owned by the form and released in FormClosing together with the temporary file's folder.
        /// </summary>
        private Stream releaseNoteData = null;
        private string tmpReleaseNoteFilePath = null;

        public FrmVersionningInfo(BoVersionningParamsMgr paramsManager, BoVersionningMgr versionningMgr, BoVersionningFilesDownloader webFilesDownloader)
        {
            InitializeComponent();
            this.applyDynamicalIcon();
            _lastVersion = versionningMgr.LastUpgrade;
            _lstUpgradeToDownload = versionningMgr.GetUpgradeList();
            _versionMgr = versionningMgr;
            _paramsMgr = paramsManager;
            _webFilesDownloader = webFilesDownloader;
            // Needs _versionMgr, _lastVersion and _webFilesDownloader, so it must run after the
            // assignments above.
            this.FillVersionInfo();

            UserAppVersions userAppVersions = new UserAppVersions(_paramsMgr.GetCompanyName(), _paramsMgr.GetProductName());
            userAppVersions.Read();
            // Days are counted from the date the update was first detected, as stored for this
            // company and product.
            remainingDays = _versionMgr.GetRemainingDaysBeforeExpiration(userAppVersions.LastUpdateDetectedOn);

            if (remainingDays <= 0)
            {
                lblVersionningCaption.Text = "A new version of this software is available, time has expired";
                btnCancel.Text = "Exit";
                // Abort lets the caller tell an expired dismissal apart from postponing with
                // Cancel.
                btnCancel.DialogResult = DialogResult.Abort;
            }
            else
            {
                lblVersionningCaption.Text = string.Format("A new version of this software is available, you have {0} days to update", remainingDays);
                btnCancel.Text = "Later";
                btnCancel.DialogResult = DialogResult.Cancel;
            }
        }

        private void applyDynamicalIcon()
        {
            // Takes the icon of the running executable and keeps the designer icon when none is
            // returned.
            Icon dyncIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            if (dyncIcon != null)
                this.Icon = dyncIcon;
        }

        #region private methods
        private void FillVersionInfo()
        {
            // The display depends on the extension, lowered so ".RTF" also matches; a missing or
            // other extension clears the box.
            string tmpExtension = System.IO.Path.GetExtension(_versionMgr.LastMajorUpgrade.ReleaseNotesFilePath).ToLowerInvariant();
            switch (tmpExtension)
            {
                case ".rtf":
                    // The downloaded stream is kept in a field, and the out parameter receives its
                    // temporary file path. When the stream is null the box stays as the designer
                    // left it, empty.
                    releaseNoteData = _webFilesDownloader.DownloadReleaseNotesFile(new ValneTia.SignedFile(_versionMgr.LastMajorUpgrade.ReleaseNotesFilePath, _versionMgr.LastMajorUpgrade.ReleaseNotesChecksum), out tmpReleaseNoteFilePath);
                    if (releaseNoteData != null)
                        rtbReleaseNotes.LoadFile(releaseNoteData, RichTextBoxStreamType.RichText);
                    break;

                case ".txt":
                    // Plain text is loaded straight as a string, with no stream or temporary file
                    // to clean up.
                    rtbReleaseNotes.Text = _webFilesDownloader.DownloadFileAsString(new ValneTia.SignedFile(_versionMgr.LastMajorUpgrade.ReleaseNotesFilePath, _versionMgr.LastMajorUpgrade.ReleaseNotesChecksum));
                    break;

                default:
                    rtbReleaseNotes.Clear();
                    break;
            }

            // The current version is shown with four parts; the new version prints as many parts
            // as its Version object holds.
            lblCurrentVersion.Text = this._versionMgr.ExtendedAppVersion.GetVersionOnFourDigits();
            lblLastVersion.Text = this._lastVersion.Version.ToString();
            lblDownloadSize.Text = SizeWithUnit(_versionMgr.GetUpdateSize());

            VersionningCriticityLevel criticityLevel = _versionMgr.GetUpdateCriticityLevel();

            // Only mandatory updates are shown bold; other levels keep the designer font.
            if (criticityLevel == VersionningCriticityLevel.Mandatory)
                lblCriticity.Font = new Font(lblCriticity.Font.Name, lblCriticity.Font.Size, FontStyle.Bold);

            // The dictionary indexer throws KeyNotFoundException for a level that has no entry.
            lblCriticity.Text = BoSoftwareDefinitions.criticitiesDictionary[criticityLevel];
        }

        private void RtbReleaseNotes_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            Uri linkUri;
            // Only absolute http, https and mailto links are opened, handed to the system's
            // default handler; any other link text does nothing.
            if (Uri.TryCreate(e.LinkText, UriKind.Absolute, out linkUri)
                && (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps || linkUri.Scheme == Uri.UriSchemeMailto))
            {
                Process.Start(linkUri.AbsoluteUri);
            }
        }

        private static string[] suffix = { "B", "KB", "MB", "GB" };
        /// <summary>
        /// Divides by 1024 until the value is under 1024 or the unit is GB, then prints two
        /// decimals. For example, 1536 gives "1.50 KB" and 2 TB gives "2048.00 GB".
        /// </summary>
        public static string SizeWithUnit(Int64 sizeInBytes)
        {
            double size = sizeInBytes;
            int i = 0;
            while (size >= 1024 && i < suffix.Length - 1)
            {
                size /= 1024;
                i++;
            }

            return string.Format("{0:0.00} {1}", size, suffix[i]);
        }
        #endregion


        private void FrmVersionningInfo_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The stream is closed first because the temporary file it reads from sits in the
            // folder deleted below.
            if (releaseNoteData != null)
            {
                releaseNoteData.Close();
                releaseNoteData.Dispose();
            }

            if (!string.IsNullOrEmpty(tmpReleaseNoteFilePath))
            {
                try
                {
                    string folderPath = System.IO.Path.GetDirectoryName(tmpReleaseNoteFilePath);
                    // Deletes the whole folder holding the temporary file, recursively, and
                    // swallows any error so closing still completes.
                    if (Directory.Exists(folderPath))
                        Directory.Delete(folderPath, true);
                }
                catch 
                {
                }
            }
    //Si on a pas cliqué sur OK / Cancel, on donne au dialog le résultat du bouton cancel 
    // (pour que si la fenetre soit fermée via la croix en haut à droite le DialogResult soit Cancel ou Abort selon le cas)
            if (!btnCancel_Ok_Clicked && this.DialogResult != DialogResult.OK)
                this.DialogResult = btnCancel.DialogResult;
        }

        /// <summary>
        /// Shared by both buttons. Their DialogResult closes the modal dialog, and this flag keeps
        /// FormClosing from overriding that result.
        /// </summary>
        private void btnCancel_Ok_Click(object sender, EventArgs e)
        {
            btnCancel_Ok_Clicked = true;
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblVersionningCaption;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.RichTextBox rtbReleaseNotes;
        private System.Windows.Forms.Label lblReleaseNote;
        private System.Windows.Forms.Label lblCurrentVersionText;
        private System.Windows.Forms.Label lblLastVersionText;
        private System.Windows.Forms.Label lblDownloadSizeText;
        private System.Windows.Forms.Label lblCurrentVersion;
        private System.Windows.Forms.Label lblLastVersion;
        private System.Windows.Forms.Label lblDownloadSize;
        private System.Windows.Forms.Label lblCriticityText;
        private System.Windows.Forms.Label lblCriticity;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ControlBox false hides the title-bar buttons. Closing by any means other than the two
        /// buttons reaches FormClosing, which substitutes the cancel button's result.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblVersionningCaption = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.rtbReleaseNotes = new System.Windows.Forms.RichTextBox();
            this.lblReleaseNote = new System.Windows.Forms.Label();
            this.lblCurrentVersionText = new System.Windows.Forms.Label();
            this.lblLastVersionText = new System.Windows.Forms.Label();
            this.lblDownloadSizeText = new System.Windows.Forms.Label();
            this.lblCurrentVersion = new System.Windows.Forms.Label();
            this.lblLastVersion = new System.Windows.Forms.Label();
            this.lblDownloadSize = new System.Windows.Forms.Label();
            this.lblCriticityText = new System.Windows.Forms.Label();
            this.lblCriticity = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblVersionningCaption
            // 
            this.lblVersionningCaption.Location = new System.Drawing.Point(12, 9);
            this.lblVersionningCaption.Name = "lblVersionningCaption";
            this.lblVersionningCaption.Size = new System.Drawing.Size(397, 21);
            this.lblVersionningCaption.TabIndex = 0;
            this.lblVersionningCaption.Text = "A new version of this software is available.";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(566, 500);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 29);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Ok_Click);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(672, 500);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(100, 29);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "Install now";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnCancel_Ok_Click);
            // 
            // rtbReleaseNotes
            // 
            this.rtbReleaseNotes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtbReleaseNotes.BackColor = System.Drawing.Color.White;
            this.rtbReleaseNotes.Location = new System.Drawing.Point(12, 71);
            this.rtbReleaseNotes.Name = "rtbReleaseNotes";
            this.rtbReleaseNotes.ReadOnly = true;
            this.rtbReleaseNotes.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.rtbReleaseNotes.Size = new System.Drawing.Size(760, 320);
            this.rtbReleaseNotes.TabIndex = 3;
            this.rtbReleaseNotes.Text = "";
            this.rtbReleaseNotes.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.RtbReleaseNotes_LinkClicked);
            // 
            // lblReleaseNote
            // 
            this.lblReleaseNote.AutoSize = true;
            this.lblReleaseNote.Location = new System.Drawing.Point(9, 52);
            this.lblReleaseNote.Name = "lblReleaseNote";
            this.lblReleaseNote.Size = new System.Drawing.Size(70, 13);
            this.lblReleaseNote.TabIndex = 4;
            this.lblReleaseNote.Text = "Release note";
            // 
            // lblCurrentVersionText
            // 
            this.lblCurrentVersionText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblCurrentVersionText.AutoSize = true;
            this.lblCurrentVersionText.Location = new System.Drawing.Point(12, 408);
            this.lblCurrentVersionText.Name = "lblCurrentVersionText";
            this.lblCurrentVersionText.Size = new System.Drawing.Size(78, 13);
            this.lblCurrentVersionText.TabIndex = 5;
            this.lblCurrentVersionText.Text = "Current version";
            // 
            // lblLastVersionText
            // 
            this.lblLastVersionText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblLastVersionText.AutoSize = true;
            this.lblLastVersionText.Location = new System.Drawing.Point(12, 430);
            this.lblLastVersionText.Name = "lblLastVersionText";
            this.lblLastVersionText.Size = new System.Drawing.Size(66, 13);
            this.lblLastVersionText.TabIndex = 6;
            this.lblLastVersionText.Text = "New version";
            // 
            // lblDownloadSizeText
            // 
            this.lblDownloadSizeText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblDownloadSizeText.AutoSize = true;
            this.lblDownloadSizeText.Location = new System.Drawing.Point(12, 453);
            this.lblDownloadSizeText.Name = "lblDownloadSizeText";
            this.lblDownloadSizeText.Size = new System.Drawing.Size(76, 13);
            this.lblDownloadSizeText.TabIndex = 7;
            this.lblDownloadSizeText.Text = "Download size";
            // 
            // lblCurrentVersion
            // 
            this.lblCurrentVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblCurrentVersion.AutoSize = true;
            this.lblCurrentVersion.Location = new System.Drawing.Point(112, 408);
            this.lblCurrentVersion.Name = "lblCurrentVersion";
            this.lblCurrentVersion.Size = new System.Drawing.Size(35, 13);
            this.lblCurrentVersion.TabIndex = 8;
            this.lblCurrentVersion.Text = "label1";
            // 
            // lblLastVersion
            // 
            this.lblLastVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblLastVersion.AutoSize = true;
            this.lblLastVersion.Location = new System.Drawing.Point(112, 430);
            this.lblLastVersion.Name = "lblLastVersion";
            this.lblLastVersion.Size = new System.Drawing.Size(35, 13);
            this.lblLastVersion.TabIndex = 9;
            this.lblLastVersion.Text = "label2";
            // 
            // lblDownloadSize
            // 
            this.lblDownloadSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblDownloadSize.AutoSize = true;
            this.lblDownloadSize.Location = new System.Drawing.Point(112, 453);
            this.lblDownloadSize.Name = "lblDownloadSize";
            this.lblDownloadSize.Size = new System.Drawing.Size(35, 13);
            this.lblDownloadSize.TabIndex = 10;
            this.lblDownloadSize.Text = "label3";
            // 
            // lblCriticityText
            // 
            this.lblCriticityText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblCriticityText.AutoSize = true;
            this.lblCriticityText.Location = new System.Drawing.Point(12, 475);
            this.lblCriticityText.Name = "lblCriticityText";
            this.lblCriticityText.Size = new System.Drawing.Size(69, 13);
            this.lblCriticityText.TabIndex = 11;
            this.lblCriticityText.Text = "Criticity Level";
            // 
            // lblCriticity
            // 
            this.lblCriticity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblCriticity.AutoSize = true;
            this.lblCriticity.Location = new System.Drawing.Point(112, 475);
            this.lblCriticity.Name = "lblCriticity";
            this.lblCriticity.Size = new System.Drawing.Size(35, 13);
            this.lblCriticity.TabIndex = 12;
            this.lblCriticity.Text = "label2";
            // 
            // FrmVersionningInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.ControlBox = false;
            this.Controls.Add(this.lblCriticity);
            this.Controls.Add(this.lblCriticityText);
            this.Controls.Add(this.lblDownloadSize);
            this.Controls.Add(this.lblLastVersion);
            this.Controls.Add(this.lblCurrentVersion);
            this.Controls.Add(this.lblDownloadSizeText);
            this.Controls.Add(this.lblLastVersionText);
            this.Controls.Add(this.lblCurrentVersionText);
            this.Controls.Add(this.lblReleaseNote);
            this.Controls.Add(this.rtbReleaseNotes);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblVersionningCaption);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(437, 413);
            this.Name = "FrmVersionningInfo";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Automatic SW Update";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmVersionningInfo_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }

}

namespace SoftwareUpgrade.GraphicalObject.FrmDlg
{
	partial class frmPatchsVersionningInfo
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

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.lblReleaseNote = new System.Windows.Forms.Label();
			this.rtbReleaseNotes = new System.Windows.Forms.RichTextBox();
			this.lblNewPatchs = new System.Windows.Forms.Label();
			this.lblDownloadSize = new System.Windows.Forms.Label();
			this.lblCurrentVersion = new System.Windows.Forms.Label();
			this.lblDownloadSizeText = new System.Windows.Forms.Label();
			this.lblCurrentVersionText = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(566, 500);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(100, 29);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "Later";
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
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "Install now";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnCancel_Ok_Click);
			// 
			// lblReleaseNote
			// 
			this.lblReleaseNote.AutoSize = true;
			this.lblReleaseNote.Location = new System.Drawing.Point(9, 52);
			this.lblReleaseNote.Name = "lblReleaseNote";
			this.lblReleaseNote.Size = new System.Drawing.Size(70, 13);
			this.lblReleaseNote.TabIndex = 6;
			this.lblReleaseNote.Text = "Release note";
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
			this.rtbReleaseNotes.TabIndex = 5;
			this.rtbReleaseNotes.Text = "";
			this.rtbReleaseNotes.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.RtbReleaseNotes_LinkClicked);
			// 
			// lblNewPatchs
			// 
			this.lblNewPatchs.AutoSize = true;
			this.lblNewPatchs.Location = new System.Drawing.Point(10, 9);
			this.lblNewPatchs.Name = "lblNewPatchs";
			this.lblNewPatchs.Size = new System.Drawing.Size(72, 13);
			this.lblNewPatchs.TabIndex = 7;
			this.lblNewPatchs.Text = "lblNewPatchs";
			// 
			// lblDownloadSize
			// 
			this.lblDownloadSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblDownloadSize.AutoSize = true;
			this.lblDownloadSize.Location = new System.Drawing.Point(112, 430);
			this.lblDownloadSize.Name = "lblDownloadSize";
			this.lblDownloadSize.Size = new System.Drawing.Size(35, 13);
			this.lblDownloadSize.TabIndex = 14;
			this.lblDownloadSize.Text = "label3";
			// 
			// lblCurrentVersion
			// 
			this.lblCurrentVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblCurrentVersion.AutoSize = true;
			this.lblCurrentVersion.Location = new System.Drawing.Point(112, 408);
			this.lblCurrentVersion.Name = "lblCurrentVersion";
			this.lblCurrentVersion.Size = new System.Drawing.Size(35, 13);
			this.lblCurrentVersion.TabIndex = 13;
			this.lblCurrentVersion.Text = "label1";
			// 
			// lblDownloadSizeText
			// 
			this.lblDownloadSizeText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblDownloadSizeText.AutoSize = true;
			this.lblDownloadSizeText.Location = new System.Drawing.Point(12, 430);
			this.lblDownloadSizeText.Name = "lblDownloadSizeText";
			this.lblDownloadSizeText.Size = new System.Drawing.Size(76, 13);
			this.lblDownloadSizeText.TabIndex = 12;
			this.lblDownloadSizeText.Text = "Download size";
			// 
			// lblCurrentVersionText
			// 
			this.lblCurrentVersionText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblCurrentVersionText.AutoSize = true;
			this.lblCurrentVersionText.Location = new System.Drawing.Point(12, 408);
			this.lblCurrentVersionText.Name = "lblCurrentVersionText";
			this.lblCurrentVersionText.Size = new System.Drawing.Size(94, 13);
			this.lblCurrentVersionText.TabIndex = 11;
			this.lblCurrentVersionText.Text = "Applied on version";
			// 
			// frmPatchsVersionningInfo
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 562);
			this.ControlBox = false;
			this.Controls.Add(this.lblDownloadSize);
			this.Controls.Add(this.lblCurrentVersion);
			this.Controls.Add(this.lblDownloadSizeText);
			this.Controls.Add(this.lblCurrentVersionText);
			this.Controls.Add(this.lblNewPatchs);
			this.Controls.Add(this.lblReleaseNote);
			this.Controls.Add(this.rtbReleaseNotes);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(437, 413);
			this.Name = "frmPatchsVersionningInfo";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Patches Versions Info";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmPatchsVersionningInfo_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Label lblReleaseNote;
		private System.Windows.Forms.RichTextBox rtbReleaseNotes;
		private System.Windows.Forms.Label lblNewPatchs;
		private System.Windows.Forms.Label lblDownloadSize;
		private System.Windows.Forms.Label lblCurrentVersion;
		private System.Windows.Forms.Label lblDownloadSizeText;
		private System.Windows.Forms.Label lblCurrentVersionText;
	}
}

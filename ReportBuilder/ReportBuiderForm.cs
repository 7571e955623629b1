/*
 * Collects a problem or suggestion report in a Windows Forms dialog: a subject, a description, one
 * drop-down per visible tracker field and a list of files to attach. On load, the configuration
 * file is read into a clsTrackerData, the drop-downs are built into pnlCombos, and a
 * clsReportBuilder is created that the later handlers share. Send validates the input, copies the
 * attachments and saves the report into the folder given by ReportFolderName. Save writes a draft
 * into the temp reports folder, and Open loads such a draft back into the controls.
 * currentTrackerFile links these actions: once it is set, Send and Save update that draft, and a
 * successful Send deletes the draft's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using TrackerData;
using ReportBuilder.Properties;
using System.Diagnostics;
using System.Linq;

namespace ReportBuilder
{
	public class ReportBuiderForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Path handed to clsTrackerData on load; the file is deleted after reading when the
		/// tracker data asks for it.
		/// </summary>
		string _ConfigFileName;
		/// <summary>
		/// Created on the first configuration read and reused afterwards; its Subject and
		/// Description hold the preset texts that validation treats as not entered.
		/// </summary>
		TrackerData.clsTrackerData _td = null;
        /// <summary>
        /// Only assigned in FormLoad, so every handler that uses it depends on the form having
        /// loaded.
        /// </summary>
        clsReportBuilder _rb;
        /// <summary>
        /// Null until a draft is saved or opened; a non-null value switches Send and Save from
        /// creating a report to updating this draft.
        /// </summary>
        string currentTrackerFile = null;
        ValneTia.AppMgr _appMgr;
		
		
		/// <summary>
		/// InitializeComponent must run before the handlers are attached, because it creates the
		/// controls they hang on.
		/// </summary>
		public ReportBuiderForm( string ConfigFileName, ValneTia.AppMgr ApplicationMgr )
		{
			_ConfigFileName = ConfigFileName;
			_appMgr = ApplicationMgr;
			InitializeComponent();

            this.Load += new EventHandler(FormLoad);
            this.txtSubject.Enter += new EventHandler(TextBoxEnter);
            this.txtDescription.Enter += new EventHandler(TextBoxEnter);
            this.btnAddFile.Click += new EventHandler(BtnAdd);
            this.btnDeleteFile.Click += new EventHandler(BtnDel);
            this.btnCancel.Click += new EventHandler(BtnCancel);
            this.btnOK.Click += new EventHandler(BtnOK);
            this.lnkReports.Click += new EventHandler(LnkReports);
            this.btnSave.Click += new EventHandler(SaveTempTracker);
            this.btnOpen.Click += new EventHandler(OpenTempTracker);
		}

       /// <summary>
       /// The extension is checked before the size, so a file failing both reports only the
       /// extension. With AttachedFileMaxSize 5, the limit is 5 × 1048576 = 5,242,880 bytes, and a
       /// 6,000,000-byte file is refused.
       /// </summary>
       private void BtnAdd(object sender, System.EventArgs e)
       {
           System.Windows.Forms.OpenFileDialog BrowseFile = new System.Windows.Forms.OpenFileDialog();
           BrowseFile.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
           if (BrowseFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
           {
               string errMsg = null;
               var filePath = BrowseFile.FileName;
               var size = _rb.FileSize(filePath);
               // 1024 × 1024, so AttachedFileMaxSize is counted in units of this many bytes.
               var mega = (long)1048576;
               var filesParams = _td.AttachedFilesParameters;
               if (!_rb.HasAllowedExtension(filePath))
               {
                   errMsg = string.Format("The file extension \"{0}\" is not allowed.", _rb.FileExtension(filePath));
               }
               else if (size > filesParams.AttachedFileMaxSize * mega)
               {
                   errMsg = string.Format("The file size {0} exceed the size limit {1}",_rb.FileSizeToDisplay(size),_rb.FileSizeToDisplay(filesParams.AttachedFileMaxSize * mega));
               }
               if (errMsg == null)
               {
                   AddListViewItem(filePath, _rb.FileSizeToDisplay(size));
               }
               else
               {
                   System.Windows.Forms.MessageBox.Show(string.Format("Can't add \"{0}\" to the list of files to send."
                                                                       + "\r\n\r\n{1}", filePath, errMsg), "File not added", MessageBoxButtons.OK, MessageBoxIcon.Warning);
               }
           }
       }

       private void BtnCancel(object sender, System.EventArgs e)
       {
           Close();
       }

       /// <summary>
       /// The list has MultiSelect off, so at most one item is selected and index 0 is that item.
       /// </summary>
       private void BtnDel(object sender, EventArgs e)
       {
           if (lvFiles.SelectedItems.Count == 0)
           {
               // The sender is cast to Button to quote its caption, so this handler expects to be
               // raised by a button.
               System.Windows.Forms.MessageBox.Show(string.Format("Please select the file you want to remove, then click \"{0}\" button"
                                                                   , ((Button)sender).Text), "No file to remove");
           }
           else
           {
               lvFiles.Items.RemoveAt(lvFiles.SelectedIndices[0]);
           }
           EnableButtons();
       }

       /// <summary>
       /// Both branches copy the attachments before saving the report, and they stop at the first
       /// failure. Only the draft branch cleans up afterwards, since a new report has no temp
       /// folder.
       /// </summary>
       private void BtnOK(object sender, System.EventArgs e)
       {
           if (IsValid())
           {
               string ErrMsg = null;
               DisableUI();
               // The file name is appended directly to this path, so the path must already end
               // with a separator.
               string path = _rb.ReportFolderName();
               if (string.IsNullOrWhiteSpace(currentTrackerFile))
               {
                   if (!_rb.SendAttachedFiles(lvFiles, path, out ErrMsg))
                   {
                       System.Windows.Forms.MessageBox.Show(ErrMsg, "Attached files error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                   }
                   else if (!this.SaveUserData(path + clsConfig.ReportShortFileName, out ErrMsg))
                   {
                       System.Windows.Forms.MessageBox.Show(ErrMsg, "Report save error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                   }
               }
               else if (!_rb.SendAttachedFiles(lvFiles, path, out ErrMsg))
               {
                   System.Windows.Forms.MessageBox.Show(ErrMsg, "Attached files error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
               }
               else if (!this.SaveUserData(path + clsConfig.ReportShortFileName, out ErrMsg, true, currentTrackerFile))
               {
                   System.Windows.Forms.MessageBox.Show(ErrMsg, "Report save error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
               }
               else
               {
                   CleanTempReportFolder();
               }
               // ErrMsg is still null only when every step succeeded; the dialog then closes,
               // otherwise the link to unsent reports is refreshed.
               if (ErrMsg == null) BtnCancel(null, null);
               else lnkReports.Visible = _rb.ReportsNotSent();
           }
       }

       /// <summary>
       /// Deletes the whole draft folder recursively, including copied attachments. Errors are
       /// swallowed, so a failed cleanup does not undo a successful send.
       /// </summary>
       private void CleanTempReportFolder()
       {
           try
           {
               Directory.Delete(Path.GetDirectoryName(currentTrackerFile), true);
           }
           catch { }
       }

		/// <summary>
		/// Order matters here: _td must exist before clsReportBuilder receives it, and before
		/// EnableButtons reads its limits and _rb.
		/// </summary>
		void FormLoad(object sender, System.EventArgs e)
		{
			GetCallingSoftwareConfiguration( _ConfigFileName );
            _rb = new clsReportBuilder(this,_td,_appMgr);
            EnableButtons();
            lnkReports.Left -= 3;
            // Open is enabled only if a file with the report's short name exists at any depth
            // under the temp reports folder.
            btnOpen.Enabled = Directory.EnumerateFiles(_appMgr.GetTempReportsFolder(), clsConfig.ReportShortFileName, SearchOption.AllDirectories).Count() > 0;
		}

        private void LnkReports(object sender, System.EventArgs e)
        {
            System.Diagnostics.Process.Start("Explorer", _appMgr.GetReportFolder());
        }

		/// <summary>
		/// The Tag marks that the user has already entered the box. The first entry clears the
		/// preset text and sets Tag to true, and later entries keep what was typed. SaveUserData
		/// copies text only from boxes with a Tag set, and LoadUI sets the Tag so that focusing a
		/// loaded draft does not wipe it.
		/// </summary>
		void TextBoxEnter( object sender, System.EventArgs e )
		{
            Control ctrl = null;
            if (sender is System.Windows.Forms.RichTextBox)
            {
                ctrl = (RichTextBox)sender;
            }
            else
            {
                ctrl = (System.Windows.Forms.TextBox)sender;
            }
            if( ctrl.Tag == null || ! ((ctrl.Tag is bool) && (bool)ctrl.Tag))
            {
                ctrl.Text = "";
                ctrl.Tag = true;
            }
		}

        /// <summary>
        /// Labels and Combos are paired by index and must have the same length. Rows are 25 pixels
        /// apart: the third row (i = 2) sits at Top 50, and every combo starts at Left 0 + 104 + 10
        /// = 114.
        /// </summary>
        void AddControlsToForm(List<System.Windows.Forms.Label> Labels, List<System.Windows.Forms.ComboBox> Combos)
        {
            int Y0 = 0;
            // Clearing first lets a repeated configuration read replace the old drop-downs instead
            // of stacking them.
            pnlCombos.Controls.Clear();
            for (int i = 0; i < Labels.Count; i++)
            {
                Label lbl = Labels[i];
                ComboBox cbo = Combos[i];

                pnlCombos.Controls.Add(lbl);
                pnlCombos.Controls.Add(cbo);

                lbl.Top = Y0 + i * 25;
                lbl.Left = 0;
                lbl.Width = 104;

                cbo.Top = lbl.Top;
                cbo.Left = lbl.Left + lbl.Width + 10;
                cbo.Width = 160;
            }
        }

       /// <summary>
       /// The first column holds the full path, shown again as the tooltip; the second column holds
       /// the display size.
       /// </summary>
       void AddListViewItem(string fileUrl, string fileSize)
       {
           var item = new ListViewItem(fileUrl);
           item.ToolTipText = fileUrl;
           item.SubItems.Add(fileSize);
           lvFiles.Items.Add(item);
           EnableButtons();
       }

       /// <summary>
       /// Locks the inputs while sending. Save, Open and Cancel stay enabled.
       /// </summary>
       void DisableUI()
       {
           List<System.Windows.Forms.Control> ctrl = new List<Control>
           {
               txtSubject, txtDescription, btnAddFile, btnDeleteFile, btnOK, lvFiles
           };
           foreach(Control combo in pnlCombos.Controls) if (combo is ComboBox) ctrl.Add(combo);
           foreach (Control uic in ctrl) uic.Enabled = false;
       }

       void EnableButtons()
       {
           btnDeleteFile.Enabled = lvFiles.Items.Count > 0;
           // With MaxAttachedFile 3, Add is disabled once the third file is listed, and deleting
           // one enables it again.
           btnAddFile.Enabled = lvFiles.Items.Count < _td.AttachedFilesParameters.MaxAttachedFile;
           lnkReports.Visible = _rb.ReportsNotSent();
       }

       /// <summary>
       /// Called on load and again when a draft is opened. The second call reuses _td, resets the
       /// subject and description to the preset texts, and rebuilds the drop-downs.
       /// </summary>
       void GetCallingSoftwareConfiguration( string FileName )
		{
            if (_td == null) _td = new TrackerData.clsTrackerData(clsTrackerData.ActionType.CreateReport, FileName);
			
            if (_td != null)
			{
                txtSubject.Text = _td.Subject;
                txtDescription.Text = _td.Description;

                lblReportedOn.Text = string.Format("Application: {0} ({1})", _td.CallingSoftware, _td.CallingSoftwareVersion);
                lblReportedBy.Text = string.Format("by {0} ({1})", _td.UserName, _td.UserEmail);

				List<System.Windows.Forms.Label> Labels = new List<System.Windows.Forms.Label>();
				List<System.Windows.Forms.ComboBox> Combos = new List<System.Windows.Forms.ComboBox>();

                GetControlsFromFields(ref Labels, ref Combos);

                AddControlsToForm(Labels, Combos);

				if( _td.DeleteAfterUse )
				{
					// File.Delete does nothing when the file is already gone, so a later call
					// after this deletion does not fail here.
					File.Delete( FileName );
				}				
			}
		}

        /// <summary>
        /// Only visible fields get a row. Each combo's Tag holds the field code, which SaveUserData
        /// and LoadUI use to match the combo back to its field.
        /// </summary>
        void GetControlsFromFields(ref List<System.Windows.Forms.Label> Labels, ref List<System.Windows.Forms.ComboBox> Combos)
        {
            if (_td.Fields != null)
            {
                foreach (clsField fld in _td.Fields.FindAll(f => f.Visible))
                {
                    System.Windows.Forms.Label lbl = new System.Windows.Forms.Label();
                    lbl.Text = fld.Label;
                    var cbo = new ComboBox();
                    cbo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                    cbo.Tag = fld.Code;

                    if (fld.Values != null)
                    {
                        foreach (clsValue item in fld.Values)
                        {
                            // Values that are null or have no code are not offered.
                            if (item != null && item.Code != null)
                            {
                                cbo.Items.Add(item);
                            }
                        }
                    }

                    // The loop stops as soon as an item is selected, so the first Default value
                    // wins. With no default, the combo stays empty.
                    for (int i = 0; (i < cbo.Items.Count) && (cbo.SelectedItem == null); i++)
                    {
                        if (((clsValue)cbo.Items[i]).Default)
                        {
                            cbo.SelectedIndex = i;
                        }
                    }

                    Labels.Add(lbl);
                    Combos.Add(cbo);
                }
            }
        }
		
		/// <summary>
		/// The fields are checked in order and only the first problem is shown. Trimming is written
		/// back into the boxes, and a text equal to the preset one counts as empty.
		/// </summary>
		bool IsValid()
		{
			string Msg = null;

            if (Msg == null)
            {
                txtSubject.Text = txtSubject.Text.Trim();
                if (txtSubject.Text.Length == 0 || txtSubject.Text == _td.Subject)
                {
                    Msg = "Please enter a subject";
                }
            }
            if (Msg == null)
            {
                txtDescription.Text = txtDescription.Text.Trim();
                if (txtDescription.Text.Length == 0 || txtDescription.Text == _td.Description)
                {
                    Msg = "Please enter a description";
                }
            }

			if( Msg != null )
			{
                MessageBox.Show(Msg, "Report can't be sent", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			return( Msg == null );
		}
		
       /// <summary>
       /// Only boxes the user entered and left non-blank overwrite _td; otherwise _td keeps its
       /// preset texts. The update flag chooses UpdateReport with the draft path over SaveReport.
       /// Exceptions become ErrMsg, and because they are not rethrown, the cursor is always
       /// restored.
       /// </summary>
       bool SaveUserData(string ReportFileName, out string ErrMsg, bool update = false, string tempTracker = null)
       {
           ErrMsg = null;
           if (txtSubject.Tag != null && !string.IsNullOrWhiteSpace(txtSubject.Text)) _td.Subject = txtSubject.Text;
           if (txtDescription.Tag != null && !string.IsNullOrWhiteSpace(txtDescription.Text)) _td.Description = txtDescription.Text;
           foreach (Control ctrl in pnlCombos.Controls)
           {
               // A combo left unselected leaves its field without a value.
               if (ctrl is ComboBox && ((ComboBox)ctrl).SelectedItem != null)
               {
                   _td.UpdateField((string)ctrl.Tag, ((TrackerData.clsValue)((ComboBox)ctrl).SelectedItem).Code);
               }
           }

           Cursor.Current = Cursors.WaitCursor;
           
           try
           {
               if (!update) _td.SaveReport(ReportFileName);
               else _td.UpdateReport(ReportFileName, tempTracker);
           }
           catch (Exception e)
           {
               ErrMsg = e.Message;
           }

           Cursor.Current = Cursors.Default;
           return ErrMsg == null;
       }

       private void OpenTempTracker(object sender, System.EventArgs e)
       {
           clsReport report = null;
           List<clsFile> files = null;
           // NoTempReport lets the dialog be skipped entirely when no draft exists.
           var frm = new TempReportsListForm(currentTrackerFile, _appMgr.GetTempReportsFolder());
           
           if (!frm.NoTempReport && frm.ShowDialog() == DialogResult.OK)
           {
               // The selected file's folder must begin with the temp reports folder path, so the
               // draft's directory is later safe to delete as a whole.
               if (!Path.GetDirectoryName(frm.SelectedFileName).StartsWith(_appMgr.GetTempReportsFolder()))
               {
                   MessageBox.Show("You must select a file in the TempReports folder.", "Wrong directory", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                   return;
               }
               currentTrackerFile = frm.SelectedFileName;
               try
               {
                   report = _td.OpenReport(currentTrackerFile, out files);
                   // Resetting to the configuration defaults and clearing the list before LoadUI
                   // makes sure nothing from the previous draft survives; LoadUI then overlays the
                   // draft's values.
                   GetCallingSoftwareConfiguration(_ConfigFileName);
                   lvFiles.Items.Clear();
                   LoadUI(report, files);
               }
               catch (Exception ex)
               {
                   MessageBox.Show(ex.Message, "Open error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
               }
           }
           btnOpen.Enabled = !frm.NoTempReport;
       }

       /// <summary>
       /// Only values that differ from the preset texts are applied, and each one gets its Tag set
       /// so it is later saved. Combos are matched by the field code in their Tag and selected by
       /// exact display text.
       /// </summary>
       private void LoadUI(clsReport report, List<clsFile> files)
       {
           if (report != null)
           {
               if (report.Description != _td.Description)
               {
                   txtDescription.Text = report.Description;
                   txtDescription.Tag = true;
               }
               if (report.Subject != _td.Subject)
               {
                   txtSubject.Text = report.Subject;
                   txtSubject.Tag = true;
               }
               foreach (clsReportField field in report.Fields)
               {
                    foreach (var ctrl in pnlCombos.Controls)
                    {
                        if (ctrl is ComboBox)
                        {
                            var combo = ctrl as ComboBox;
                            if (combo.Tag.ToString() == field.Code)
                            {
                                // If no item's text matches exactly, FindStringExact returns -1
                                // and the indexer throws. The exception reaches OpenTempTracker's
                                // catch and is shown as an open error.
                                combo.SelectedItem = combo.Items[combo.FindStringExact(field.Value)];
                                break;
                            }
                        }
                    }
               }
               if (files != null)
               {
                   // Files named like DebugInfos.zip are not listed, so the user never sees or
                   // removes them.
                   foreach (clsFile file in files.Where(x => !x.Name.EndsWith("DebugInfos.zip")))
                   {
                       AddListViewItem(file.Name, _rb.FileSizeToDisplay(file.Size));
                   }
               }
           }
       }

       /// <summary>
       /// Requires only a subject that differs from the preset text, not the full IsValid check, so
       /// an incomplete draft can be kept.
       /// </summary>
       private void SaveTempTracker(object sender, System.EventArgs e)
       {
           string errMsg = null, path;
           if (txtSubject.Text == _td.Subject || string.IsNullOrWhiteSpace(txtSubject.Text))
           {
               MessageBox.Show("Please enter a subject to remind you of your tracker.", "Missing subject", MessageBoxButtons.OK, MessageBoxIcon.Warning);
               return;
           }
           if (string.IsNullOrEmpty(currentTrackerFile))
           {
               path = _rb.TempReportFolderName();
               // The first save creates a new temp folder and fixes currentTrackerFile, so later
               // saves update this same draft.
               currentTrackerFile = path + clsConfig.ReportShortFileName;
               if (!_rb.SendAttachedFiles(lvFiles, path, out errMsg))
               {
                   MessageBox.Show(errMsg, "Attached files error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
               }
               else if (!SaveUserData(currentTrackerFile,out errMsg))
               {
                   MessageBox.Show(errMsg, "Report save error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
               }
               
           }
           else
           {
               path = Path.GetDirectoryName(currentTrackerFile);
               if (!_rb.SendAttachedFiles(lvFiles, path, out errMsg))
               {
                   MessageBox.Show(errMsg, "Attached files error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
               }
               // Here the report is saved even when copying attachments failed, and errMsg then
               // reflects only this save.
               if (!SaveUserData(currentTrackerFile, out errMsg, true))
               {
                   MessageBox.Show(errMsg, "Report save error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
               }
           }
           if (errMsg == null)
           {
               // A draft now exists, so it can be reopened.
               btnOpen.Enabled = true;
           }
       }

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// InitializeComponent leaves this unassigned, which is why Dispose checks it for null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel pnlHeader;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Label lblSubject;
		private System.Windows.Forms.TextBox txtSubject;
		private System.Windows.Forms.RichTextBox txtDescription;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.ListView lvFiles;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		/// <summary>
		/// AutoScroll keeps many fields reachable: with rows 25 pixels apart, twelve rows fit in
		/// the 300-pixel height before it scrolls.
		/// </summary>
		private System.Windows.Forms.Panel pnlCombos;
		private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnDeleteFile;
		private System.Windows.Forms.Button btnAddFile;
		private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label lblReportedOn;
        private System.Windows.Forms.LinkLabel lnkReports;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnOpen;
        private System.Windows.Forms.Label lblReportedBy;

		/// <summary>
		/// Creates and lays out the controls. btnCancel returns Cancel and is the CancelButton, so
		/// Escape closes the form; btnOK is the AcceptButton.
		/// </summary>
		void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportBuiderForm));
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.btnOpen = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.lblSubject = new System.Windows.Forms.Label();
            this.txtSubject = new System.Windows.Forms.TextBox();
            this.txtDescription = new System.Windows.Forms.RichTextBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this.lvFiles = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.pnlCombos = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnDeleteFile = new System.Windows.Forms.Button();
            this.btnAddFile = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.lblReportedOn = new System.Windows.Forms.Label();
            this.lnkReports = new System.Windows.Forms.LinkLabel();
            this.lblReportedBy = new System.Windows.Forms.Label();
            this.pnlHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlHeader
            // 
            this.pnlHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(149)))), ((int)(((byte)(38)))));
            this.pnlHeader.Controls.Add(this.lblTitle);
            this.pnlHeader.ForeColor = System.Drawing.SystemColors.ControlText;
            this.pnlHeader.Location = new System.Drawing.Point(0, 0);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new System.Drawing.Size(712, 50);
            this.pnlHeader.TabIndex = 14;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Location = new System.Drawing.Point(10, 14);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(282, 19);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Raise a suggestion or a problem";
            // 
            // btnOpen
            // 
            this.btnOpen.BackColor = System.Drawing.Color.Transparent;
            this.btnOpen.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnOpen.Location = new System.Drawing.Point(411, 446);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new System.Drawing.Size(90, 23);
            this.btnOpen.TabIndex = 2;
            this.btnOpen.Text = "Open";
            this.btnOpen.UseVisualStyleBackColor = false;
            // 
            // btnSave
            // 
            this.btnSave.BackColor = System.Drawing.Color.Transparent;
            this.btnSave.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnSave.Location = new System.Drawing.Point(509, 446);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(90, 23);
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = false;
            // 
            // lblSubject
            // 
            this.lblSubject.AutoSize = true;
            this.lblSubject.Location = new System.Drawing.Point(11, 63);
            this.lblSubject.Name = "lblSubject";
            this.lblSubject.Size = new System.Drawing.Size(43, 13);
            this.lblSubject.TabIndex = 15;
            this.lblSubject.Text = "Subject";
            // 
            // txtSubject
            // 
            this.txtSubject.Location = new System.Drawing.Point(60, 60);
            this.txtSubject.Name = "txtSubject";
            this.txtSubject.Size = new System.Drawing.Size(639, 20);
            this.txtSubject.TabIndex = 10;
            // 
            // txtDescription
            // 
            this.txtDescription.AcceptsTab = true;
            this.txtDescription.Location = new System.Drawing.Point(313, 116);
            this.txtDescription.MaxLength = 200000;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.txtDescription.Size = new System.Drawing.Size(386, 215);
            this.txtDescription.TabIndex = 11;
            this.txtDescription.Text = "";
            // 
            // lblDescription
            // 
            this.lblDescription.AutoSize = true;
            this.lblDescription.Location = new System.Drawing.Point(310, 100);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(60, 13);
            this.lblDescription.TabIndex = 18;
            this.lblDescription.Text = "Description";
            // 
            // lvFiles
            // 
            this.lvFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lvFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvFiles.GridLines = true;
            this.lvFiles.Location = new System.Drawing.Point(313, 333);
            this.lvFiles.MultiSelect = false;
            this.lvFiles.Name = "lvFiles";
            this.lvFiles.Size = new System.Drawing.Size(386, 78);
            this.lvFiles.TabIndex = 30;
            this.lvFiles.UseCompatibleStateImageBehavior = false;
            this.lvFiles.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "File name";
            this.columnHeader1.Width = 314;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "File size";
            this.columnHeader2.Width = 68;
            // 
            // pnlCombos
            // 
            this.pnlCombos.AutoScroll = true;
            this.pnlCombos.Location = new System.Drawing.Point(14, 100);
            this.pnlCombos.Name = "pnlCombos";
            this.pnlCombos.Size = new System.Drawing.Size(293, 300);
            this.pnlCombos.TabIndex = 2;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(313, 446);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnDeleteFile
            // 
            this.btnDeleteFile.Location = new System.Drawing.Point(313, 412);
            this.btnDeleteFile.Name = "btnDeleteFile";
            this.btnDeleteFile.Size = new System.Drawing.Size(75, 23);
            this.btnDeleteFile.TabIndex = 3;
            this.btnDeleteFile.Text = "Delete file";
            this.btnDeleteFile.UseVisualStyleBackColor = true;
            // 
            // btnAddFile
            // 
            this.btnAddFile.Location = new System.Drawing.Point(394, 412);
            this.btnAddFile.Name = "btnAddFile";
            this.btnAddFile.Size = new System.Drawing.Size(75, 23);
            this.btnAddFile.TabIndex = 4;
            this.btnAddFile.Text = "Add file";
            this.btnAddFile.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(607, 446);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(90, 23);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "Send";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // lblReportedOn
            // 
            this.lblReportedOn.AutoSize = true;
            this.lblReportedOn.Location = new System.Drawing.Point(11, 452);
            this.lblReportedOn.Name = "lblReportedOn";
            this.lblReportedOn.Size = new System.Drawing.Size(66, 13);
            this.lblReportedOn.TabIndex = 43;
            this.lblReportedOn.Text = "Application:";
            // 
            // lnkReports
            // 
            this.lnkReports.AutoSize = true;
            this.lnkReports.Location = new System.Drawing.Point(11, 416);
            this.lnkReports.Name = "lnkReports";
            this.lnkReports.Size = new System.Drawing.Size(118, 13);
            this.lnkReports.TabIndex = 45;
            this.lnkReports.TabStop = true;
            this.lnkReports.Text = "Explore not sent reports";
            // 
            // lblReportedBy
            // 
            this.lblReportedBy.AutoSize = true;
            this.lblReportedBy.Location = new System.Drawing.Point(13, 472);
            this.lblReportedBy.Name = "lblReportedBy";
            this.lblReportedBy.Size = new System.Drawing.Size(18, 13);
            this.lblReportedBy.TabIndex = 46;
            this.lblReportedBy.Text = "by";
            // 
            // ReportBuiderForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(711, 493);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnOpen);
            this.Controls.Add(this.lblReportedBy);
            this.Controls.Add(this.lnkReports);
            this.Controls.Add(this.lblReportedOn);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnDeleteFile);
            this.Controls.Add(this.btnAddFile);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.pnlCombos);
            this.Controls.Add(this.lvFiles);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.txtDescription);
            this.Controls.Add(this.txtSubject);
            this.Controls.Add(this.lblSubject);
            this.Controls.Add(this.pnlHeader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReportBuiderForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Tracker form";
            this.pnlHeader.ResumeLayout(false);
            this.pnlHeader.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}

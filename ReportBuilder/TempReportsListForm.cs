/*
 * Builds a dialog that finds every draft report file under the given folder and its subfolders,
 * shows each draft's subject, and maps the list selection back to the file path at the same index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using TrackerData;

namespace ReportBuilder
{
	/// <summary>
	/// Lists the drafts saved under the temp reports folder by their subject; OK returns the full
	/// path of the chosen draft.
	/// </summary>
	public class TempReportsListForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Paths in the same order as the list box items, so an item's index is also its index
		/// here.
		/// </summary>
		List<string> _files = new List<string>();

		public TempReportsListForm( string CurrentTrackerFile, string TempReportsFolder )
		{
			InitializeComponent();

			if (Directory.Exists(TempReportsFolder))
				_files.AddRange(Directory.GetFiles(TempReportsFolder, clsConfig.ReportShortFileName, SearchOption.AllDirectories));
			foreach (string file in _files)
				lstReports.Items.Add(clsTrackerData.DeserializeReportSubject(file));

			// The draft being edited is selected first, otherwise the first one in the list.
			if (_files.Count > 0)
				lstReports.SelectedIndex = Math.Max(0, _files.IndexOf(CurrentTrackerFile));
		}

		public bool NoTempReport
		{
			get { return _files.Count == 0; }
		}

		public string SelectedFileName
		{
			// Null when no row is selected; otherwise the path whose subject is shown in the
			// selected row.
			get { return lstReports.SelectedIndex < 0 ? null : _files[lstReports.SelectedIndex]; }
		}

		#region Windows Form Designer generated code
		private System.Windows.Forms.ListBox lstReports;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		void InitializeComponent()
		{
			this.lstReports = new System.Windows.Forms.ListBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lstReports
			// 
			this.lstReports.Location = new System.Drawing.Point(12, 12);
			this.lstReports.Name = "lstReports";
			this.lstReports.Size = new System.Drawing.Size(360, 199);
			this.lstReports.TabIndex = 0;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(186, 222);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(90, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "Open";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(282, 222);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(90, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			// 
			// TempReportsListForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 257);
			this.Controls.Add(this.lstReports);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TempReportsListForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Saved reports";
			this.ResumeLayout(false);
		}
		#endregion
	}
}

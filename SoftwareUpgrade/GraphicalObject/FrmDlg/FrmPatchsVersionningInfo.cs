/*
 * Shows the pending patches before they are installed. On construction it reads the per-user
 * version record, asks the versioning manager how many days remain since the last detected file
 * upgrade, and fills in the header, the current version, the merged release notes and the total
 * download size. Release notes for each non-commercial patch are fetched through the files
 * downloader and merged into one rich text box. On close, the form releases the downloaded notes
 * stream and deletes its temporary folder. A close that came from neither button becomes the
 * cancel button's result: Cancel while time remains, Abort once it has expired.
 */
using ValneTia;
using SoftwareUpgrade.BusinessObject.Versionning;
using SoftwareUpgrade.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace SoftwareUpgrade.GraphicalObject.FrmDlg
{
    internal partial class frmPatchsVersionningInfo : Form
	{
		private BoVersionningMgr versionMgr;
		private BoVersionningParamsMgr paramsMgr;
		private BoVersionningFilesDownloader _webFilesDownloader;
		/// <summary>
		/// Holds the most recent .rtf notes stream so FormClosing can close it.
		/// </summary>
		private Stream releaseNoteData;
		/// <summary>
		/// Temporary path the downloader saved the latest .rtf notes to; FormClosing deletes its
		/// whole folder.
		/// </summary>
		private string tmpReleaseNoteFilePath;
		/// <summary>
		/// Set by either button, so FormClosing can tell a button close from any other close.
		/// </summary>
		private bool btnCancel_Ok_Clicked = false;

        public frmPatchsVersionningInfo(BoVersionningParamsMgr paramsManager, BoVersionningMgr versionManager, BoVersionningFilesDownloader webFilesDownloader)
		{
			InitializeComponent();
			paramsMgr = paramsManager;
			versionMgr = versionManager;
			_webFilesDownloader = webFilesDownloader;
			// Runs after InitializeComponent because it overwrites designer texts and the cancel
			// button's DialogResult.
			InitData();
		}

		private void InitData()
		{
			Int64 totalDownloadSize = 0;

			UserAppVersions upAppVersion = new UserAppVersions(paramsMgr.GetCompanyName(), paramsMgr.GetProductName());
			upAppVersion.Read();

			// The countdown starts from the per-user LastFileUpgradeDetectedOn value.
			int revisedExpirationDays = versionMgr.GetRemainingDaysBeforeExpiration(upAppVersion.LastFileUpgradeDetectedOn);

			// Zero or negative days means the deadline has passed. The cancel button then reads
			// Exit and returns Abort instead of Later and Cancel.
			if (revisedExpirationDays > 0)
			{
				// A count of 0 or 1 gets the singular message.
				if (versionMgr.FileUpgradeList.Count > 1)
				{
					lblNewPatchs.Text = string.Format("There are new patches ready for installation, you have {0} days to update", revisedExpirationDays);
				}
				else
				{
					lblNewPatchs.Text = string.Format("There is a patch ready for installation, you have {0} days to update", revisedExpirationDays);
				}

				btnCancel.Text = "Later";
				btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			}
			else
			{
				if (versionMgr.FileUpgradeList.Count > 1)
				{
					lblNewPatchs.Text = "There are new patches ready for installation, time has expired";
				}
				else
				{
					lblNewPatchs.Text = "There is a patch ready for installation, time has expired";
				}

				btnCancel.Text = "Exit";
				btnCancel.DialogResult = System.Windows.Forms.DialogResult.Abort;
			}

			lblCurrentVersion.Text = versionMgr.ExtendedAppVersion.GetVersionOnFourDigits();

			foreach (BoFileUpgrade fileUpgrade in versionMgr.FileUpgradeList)
			{
				// Commercial patches add neither release notes nor download size. For example,
				// non-commercial patches of 1000 and 2500 bytes plus a commercial one of 5000 give
				// a total of 3500.
				if (!fileUpgrade.IsCommercialPatch)
				{
					string fileExtension = Path.GetExtension(fileUpgrade.ReleaseNotesFilePath).ToLowerInvariant();

					switch (fileExtension)
					{
						case ".rtf":

							{
								// Returns the notes as a stream and reports the temporary file
								// they were saved to. A null stream leaves the notes box
								// unchanged, though the size is still counted.
								releaseNoteData = _webFilesDownloader.DownloadReleaseNotesFile(new SignedFile(fileUpgrade.ReleaseNotesFilePath, fileUpgrade.ReleaseNotesChecksum), out tmpReleaseNoteFilePath);
								if (releaseNoteData != null)
								{
									RichTextBox mainRTF = new RichTextBox();
									mainRTF.Rtf = rtbReleaseNotes.Rtf;
									RichTextBox toAppendRTF = new RichTextBox();
									toAppendRTF.LoadFile(releaseNoteData, RichTextBoxStreamType.RichText);
									// Joins two RTF documents by cutting the last three characters
									// of the current text and the leading brace of the downloaded
									// one, so the new content lands inside the single existing
									// document.
									rtbReleaseNotes.Rtf = mainRTF.Rtf.Substring(0, mainRTF.Rtf.Length - 3) + toAppendRTF.Rtf.Substring(1, toAppendRTF.Rtf.Length - 1);
								}
							}

							break;

						case ".txt":
							// Text notes are appended as plain text followed by a blank line.
							// Other extensions show no notes but still count toward the size.
							rtbReleaseNotes.AppendText(_webFilesDownloader.DownloadFileAsString(new SignedFile(fileUpgrade.ReleaseNotesFilePath, fileUpgrade.ReleaseNotesChecksum)) + "\r\n\r\n");
							break;

						default:
							break;
					}

					totalDownloadSize += fileUpgrade.FileSize;
				}
			}

			// The raw byte total is turned into a readable string with a unit.
			lblDownloadSize.Text = FrmVersionningInfo.SizeWithUnit(totalDownloadSize);
		}

		private void RtbReleaseNotes_LinkClicked(object sender, LinkClickedEventArgs e)
		{
			Uri linkUri;
			// Only absolute http, https, ftp and mailto links are handed to the shell. Anything
			// else, such as a relative link or a local path, is ignored.
			if (Uri.TryCreate(e.LinkText, UriKind.Absolute, out linkUri)
				&& (linkUri.Scheme == Uri.UriSchemeHttp
					|| linkUri.Scheme == Uri.UriSchemeHttps
					|| linkUri.Scheme == Uri.UriSchemeFtp
					|| linkUri.Scheme == Uri.UriSchemeMailto))
			{
				Process.Start(linkUri.AbsoluteUri);
			}
		}

		private void frmPatchsVersionningInfo_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (releaseNoteData != null)
			{
				releaseNoteData.Close();
				releaseNoteData.Dispose();
			}

			// cleaning
			if (!string.IsNullOrEmpty(tmpReleaseNoteFilePath))
			{
				try
				{
					string directory = Path.GetDirectoryName(tmpReleaseNoteFilePath);
					if (Directory.Exists(directory))
					{
						// Removes the whole folder holding the temporary notes file, not just the
						// file. Any failure is swallowed, so closing always proceeds.
						Directory.Delete(directory, true);
					}
				}
				catch 
				{
					// unable to delete, but not a problem....
				}
			}

			// Gives a close that came from neither button the same result as the cancel button. It
			// stays Abort after expiry, so that state cannot be closed as a plain Cancel.
			if (!btnCancel_Ok_Clicked && this.DialogResult != DialogResult.OK)
			{
				this.DialogResult = btnCancel.DialogResult;
			}
		}

		private void btnCancel_Ok_Click(object sender, EventArgs e)
		{
			btnCancel_Ok_Clicked = true;
		}
	}
}

/*
 * Fetches one signed file into a local folder and records whether it finished and any error. A web
 * site is downloaded over HTTP; otherwise the file is copied from a replication folder. With a
 * progress bar, an asynchronous download is started and the form blocks in ShowDialog. Progress
 * and completion callbacks are marshalled onto the UI thread, and completion closes the form so
 * DownloadFile returns. Callers read IsDownloadCompleted and ExceptionRaised afterwards.
 */
using ValneTia.Networking;
using SoftwareUpgrade.BusinessObject.Versionning;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace SoftwareUpgrade.GraphicalObject.FrmDlg
{
    internal partial class FrmProgressDownload : Form
    {
        /// <summary>
        /// Created only for web sites; stays null when the copy branch runs.
        /// </summary>
        HttpDownloader downloader;
        Exception exceptionRaised;
		bool isDownloadCompleted; 

        public Exception ExceptionRaised
        {
            get { return exceptionRaised; }
        }

        public bool IsDownloadCompleted
        {
            get { return isDownloadCompleted; }
        }

        #region Constructor

        public FrmProgressDownload()
        {
            InitializeComponent();
			isDownloadCompleted = false;
			exceptionRaised = null;
        }

        #endregion

        #region Class Methods

        public void DownloadFile(IVersionningDataWebSite webSite, ValneTia.SignedFile serverFile, string localFolderPath, bool showProgressBar)
        {
            this.Text = "Downloading : " + Path.GetFileName(serverFile.Name);

			if (webSite.IsAWebSite)
			{
				downloader = new HttpDownloader(webSite.Url, webSite.Login, webSite.Password, false);

				if (showProgressBar)
				{
					// Call async download method
					downloader.DownloadFileAsync(serverFile, localFolderPath, UpdateProgress, CompleteFileDownload);
					// Block modal
					ShowDialog();
				}
				else
				{
					// Synchronous path: no window is shown, and the result comes straight from the
					// downloader.
					isDownloadCompleted = downloader.DownloadFile(serverFile, localFolderPath);
				}
			}
			else
			{
				//
				// Source file
				string srcFile = Path.Combine(webSite.ReplicationFolderPath, serverFile.Name);
				// local file
				string dstFile = Path.Combine(localFolderPath, serverFile.Name);
				//
				// check if the file already exists (if the local file has been previously downloaded)
				if (File.Exists(dstFile))
				{
					// File.Copy without overwrite throws when the target exists, so an earlier
					// copy is removed first. Copy errors are not caught here and reach the caller.
					File.Delete(dstFile);
				}
				//
				File.Copy(srcFile, dstFile);

				// Set only once the copy has succeeded.
				isDownloadCompleted = true;
			}
        }

        /// <summary>
        /// Download progress changed.
        /// </summary>
        /// <param name="percent">percent download</param>
        private void UpdateProgress(int percent)
        {
            // Need to be thread safe

            if (this.InvokeRequired)
            {
                // Invoke blocks the download thread until the bar is updated.
                this.Invoke((MethodInvoker)(() =>
               {
                   // The bar keeps its default 0 to 100 range, so percent outside it makes the
                   // setter throw.
                   updateProgressBar.Value = percent;
               }));
            }
            else
            {
                updateProgressBar.Value = percent;
            }
        }

        /// <summary>
        /// Downloading completed
        /// </summary>
        /// <param name="e">Async completed event arguments</param>
        private void CompleteFileDownload(AsyncCompletedEventArgs e)
        {
            // Well, we need to wait for throwing async event
            do
            {
            }
            while(downloader.IsBusy);

            // Need to be thread safe

            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                  {
						// A failed but uncancelled download still sets completed to true, so
						// callers must check ExceptionRaised as well.
						isDownloadCompleted = !e.Cancelled;
						if (e.Error != null) 
						{
							exceptionRaised = e.Error;
						}
                      Close();
                  }));
            }
            else
            {
					isDownloadCompleted = !e.Cancelled;
				if (e.Error != null)
				{
					exceptionRaised = e.Error;
				}
                Close();
            }
        }

        #endregion

        #region good disposing methods

        protected override void Dispose(bool disposing)
        {
            // The downloader is disposed whenever one was created, whatever the disposing flag.
            if (downloader != null) downloader.Dispose();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}

/*
 * Provides file helpers for assembling a report. It creates timestamped folders under the report
 * or temp report folder given by AppMgr, formats sizes, and checks extensions against the tracker
 * data's prohibited list. It also copies the files listed in a ListView into a report folder and
 * registers each one in the tracker data's file list. Copied files are renamed through
 * RenderFileName only when the destination is outside the temp reports folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using TrackerData;
using TrackerData.Logging;
using ValneTia;

namespace ReportBuilder
{
    public class clsReportBuilder
    {
        #region Private props
        /// <summary>
        /// Sizes use binary units: 1 MB is 1024 × 1024 bytes.
        /// </summary>
        private const int OneMegaByte = 1048576;
        private const int OneKiloByte = 1024;

        private ReportBuiderForm _Form;
        private clsTrackerData _td;
        private AppMgr _appMgr;
        #endregion

        #region .ctor
        public clsReportBuilder(ReportBuiderForm Form, clsTrackerData TrackerData, AppMgr ApplicationMgr)
        {
            _Form = Form;
            _td = TrackerData;
            _appMgr = ApplicationMgr;
        }
        #endregion

        #region Public methods
        public string FileExtension(string FileName)
        {
            var fileItemInfo = new FileInfo(FileName);

            // FileInfo.Extension includes the leading dot, so "a.tar.gz" gives "gz" and a name
            // without a dot gives "".
            return fileItemInfo.Extension.Replace(".", "");
        }

        public long FileSize(string FileName)
        {
            // A missing file reports 0, the same as an empty file.
            long result = 0;

            if (File.Exists(FileName))
            {
                var fileItemInfo = new FileInfo(FileName);
                result = fileItemInfo.Length;
            }

            return result;
        }

        public string FileSizeToDisplay(long FileSize)
        { 
            string result = "";

            // Integer division truncates: 1,572,864 bytes shows "1 MB", 1536 shows "1 KB" and 1023
            // shows "1023 B".
            if (FileSize >= OneMegaByte)
            {
                result = (FileSize / OneMegaByte).ToString() + " MB";
            }
            else if (FileSize >= OneKiloByte)
            {
               result  = (FileSize / OneKiloByte).ToString() + " KB";
            }
            else
            {
                result = FileSize.ToString() + " B";
            }

            return result;
        }

        public bool HasAllowedExtension(string FileName)
        {
            string Extension = FileExtension(FileName);

            // Both sides are lower-cased, so the match ignores case. Find returns null when
            // nothing matches, which means the extension is allowed.
            return _td.ProhibitedExtensions.Find(delegate(string item) { return item.ToLower() == Extension.ToLower(); }) == null;
        }

        public string ReportFolderName()
        {
            //returns a folder name inside the reports folder
            string result = string.Format(@"{0}\Report_{1}", _appMgr.GetReportFolder(), DateTime.Now.ToString("yyMMdHHmmss"));

            // Names have one-second resolution, so calls within the same second share one folder.
            if (!Directory.Exists(result)) Directory.CreateDirectory(result);

            // The trailing backslash lets callers append a file name directly.
            return result + @"\";
        }

        public string TempReportFolderName()
        {
            //returns a folder name inside the temp reports folder
            string result = string.Format(@"{0}\Report_{1}", _appMgr.GetTempReportsFolder(), DateTime.Now.ToString("yyMMdHHmmss"));

            if (!Directory.Exists(result)) Directory.CreateDirectory(result);

            return result + @"\";
        }

        public bool ReportsNotSent()
        {
            var dirOfReports = new System.IO.DirectoryInfo(_appMgr.GetReportFolder());
            var reportsList = dirOfReports.GetDirectories();

            // Any remaining subfolder counts as an unsent report, whatever it contains.
            return reportsList.GetLength(0) != 0;
        }

        public bool SendAttachedFiles(ListView ListView, string ReportFolderName, out string ErrMsg)
        {
            // Null means no failure so far; each failed copy appends one line.
            ErrMsg = null;

            if (ListView.Items.Count > 0)
            {
                for (int i = 0; i < ListView.Items.Count; i++)
                {
                    string newFileName = Path.GetFileName(ListView.Items[i].SubItems[0].Text);

                    // This is a prefix test on the path, so any folder beneath the temp reports
                    // folder keeps original file names.
                    if (!ReportFolderName.StartsWith(_appMgr.GetTempReportsFolder()))
                    {
                        //for attached file renders new file name always
                        newFileName = RenderFileName(newFileName);
                    }

                    // A file is registered only when no registered name is a suffix of the new
                    // name; registered "a.txt" also matches "<stamp>_a.txt". The size comes from
                    // the source file.
                    if (!_td.GetFiles().Any(x => newFileName.EndsWith(x.Name)))
                    {
                        var fileItemInfo = new FileInfo(ListView.Items[i].SubItems[0].Text);
                        _td.GetFiles().Add(new clsFile(newFileName, fileItemInfo.Length));
                    }

                    string fileFrom = ListView.Items[i].SubItems[0].Text;
                    string fileTo = Path.Combine(ReportFolderName, newFileName);

                    // This skips copying a file onto its own path.
                    if (fileTo != fileFrom)
                    {
                        try
                        {
                            // File.Copy without overwrite throws when the target exists, so the
                            // old copy is deleted first. A failure is logged and recorded, and the
                            // loop moves on to the next file.
                            if (File.Exists(fileTo)) File.Delete(fileTo);
                            File.Copy(fileFrom, fileTo);
                        }
                        catch (Exception ex)
                        {
                            //logging of HW-7602
                            TdataLogger.FileLogger.Error(ex.Message);
                            ErrMsg = ErrMsg == null ? "" : ErrMsg + Environment.NewLine;
                            ErrMsg = ErrMsg + string.Format("Couldn't copy \"{0}\" to \"{1}\" because of the error \"{2}\"", fileFrom, fileTo, ex.Message);
                        }
                    }
                }
            }

            // Returns true only when every copy succeeded, or when the list is empty.
            return ErrMsg == null;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Turns "my file.txt" into "&lt;stamp&gt;_myfile.txt". Because the stamp is only a prefix,
        /// the extension stays last, so FileExtension still reads it.
        /// </summary>
        private string RenderFileName(string FileName)
        {
            // Remove accents first, as the conversion below turns accented letters into "?"
            string result = _td.RemoveAccents(FileName);

            // Convert to ASCII symbols through the cyrillic code page
            byte[] icsBytes = Encoding.GetEncoding(1251).GetBytes(result);
            // Bytes above 127 are not ASCII and decode as "?" characters, which file names can't
            // hold: they become "_".
            result = Encoding.ASCII.GetString(icsBytes).Replace("?", "_");

            // Remove spaces
            result = result.Replace(" ", "");
            // Add datetime stamp
            result = DateTime.Now.ToString("yyMMdHHmmss") + "_" + result;

            return result;
        }
        #endregion
    }
}

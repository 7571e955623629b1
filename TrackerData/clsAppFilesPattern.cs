/*
 * Pairs a folder and a file search pattern with a recursion flag and a day count; the constructor
 * stores the four values unchanged.
 */
using System;

namespace TrackerData
{
    public class clsAppFilesPattern
    {
        #region Public Members
        public String Folder;
        public String Pattern;
        public Boolean Recursive;
        public Int32 NbDays;
        #endregion

        #region Constructors
        public clsAppFilesPattern(String FolderName, String SearchPattern, Boolean RecursiveMode, Int32 nbDays)
        {
            Folder = FolderName;
            Pattern = SearchPattern;
            Recursive = RecursiveMode;
            NbDays = nbDays;
        }
        #endregion
    }
}

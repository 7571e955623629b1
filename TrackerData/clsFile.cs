using System;

namespace TrackerData
{
    /// <summary>
    /// A file name with its size in bytes, held as 64-bit so large files fit.
    /// </summary>
    public class clsFile
    {
        #region Public Members
        public Int64 Size;
        public String Name;
        #endregion

        #region Constructors
        public clsFile(String Name, Int64 Size)
        {
            this.Size = Size;
            this.Name = Name;
        }
        #endregion
    }
}

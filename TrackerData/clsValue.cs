namespace TrackerData
{
    /// <summary>
    /// Stores name/value pairs to be used in collection lists (Dictionaries, KeyValues, etc.)
    /// </summary>
    public class clsValue
    {
        /// <summary>
        /// the text displayed to the user
        /// </summary>
        public string Code;
        
        /// <summary>
        /// if true, indicates that the value should be the default data entry value for the data value
        /// </summary>
        public bool Default;

        #region Standard Procedures

        /// <summary>
        /// Returning Code lets a clsValue be shown directly in list controls and string output; a
        /// null Code gives a null string.
        /// </summary>
        public override string ToString()
        {
            return Code;
        }

        /// <summary>
        /// Create a new clsValue
        /// </summary>
        /// <param name="Code">The string to display in the gui</param>
        public clsValue(string Code)
        {
            // Default is left false, so a value built this way is never the default entry.
            this.Code = Code;
        }

        /// <summary>
        /// Create a new clsValue
        /// </summary>
        /// <param name="Code">The string to display in the gui</param>
        /// <param name="Default">if true, the value is the default data entry value</param>
        public clsValue(string Code, bool Default)
        {
            this.Code = Code;
            this.Default = Default;
        }
        #endregion
    } // end of clsValue
}

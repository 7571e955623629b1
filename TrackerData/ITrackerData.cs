using System.Runtime.InteropServices;

using ValneTia;
using TrackerData.Logging;

namespace TrackerData
{
    /// <summary>
    /// Interface class containing procedures that add functionality to NetTrackerData.
    /// Is also the interface that is used when creating a COM interface
    /// </summary>
    [GuidAttribute("4D1130C6-5943-4074-8B8C-D156C25F4A10")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITrackerData
    {
        #region Properties

        /// <summary>
        /// Assigns the name of the file to create
        /// </summary>
        [DispId(1)]
        string FileName
        {
            // Write-only, as are the other properties here, so COM clients can assign these values
            // but cannot read them back.
            set;
        }

        /// <summary>
        /// The string that will be used when creating the @DataEntryUser field.
        /// </summary>
        [DispId(2)]
        string UserName
        {
            set;
        }

        /// <summary>
        /// The string that will be used when creating the @DataEntryUserEmail field.
        /// </summary>
        [DispId(3)]
        string UserEmail
        {
            set;
        }

        /// <summary>
        /// The string that will be used when creating the @SoftwareVersion field.
        /// </summary>
        [DispId(4)]
        string CallingSoftwareVersion
        {
            set;
        }

        /// <summary>
        /// Assigns a value to a clsFieldDef object
        /// </summary>
        /// <param name="FieldCode">the code of the clsFieldDef object</param>
        /// <param name="FieldValue">the value to assign to the values of the object</param>
        [DispId(5)]
        bool SetFieldValue(string FieldCode, string FieldValue);

        /// <summary>
        /// Assigns an array of values to a clsFieldDef object
        /// </summary>
        /// <param name="FieldCode">the code of the clsFieldDef object</param>
        /// <param name="FieldValues">the array of value to assign to the values of the object</param>
        /// <param name="DefaultValueNumber">the index of the value in the array that should be indicated as the default value</param>
        [DispId(6)]
        bool SetFieldValues(string FieldCode, string FieldValues, int DefaultValueNumber);

        /// <summary>
        /// Certain uses of the Tracker Component Library requires that temporary files be create
        /// to do calculations. DeleteAfterUse tells NetTrackerData whether or not to delete those files.
        /// If your config file needs information contained in those files, set this to false.
        /// </summary>
        [DispId(7)]
        bool DeleteAfterUse
        {
            set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the config file containing all of the values.
        /// This is used when the program needs to continue using NetTrackerDataDLL.dll to create the tree
        /// structure and save the config file.
        /// </summary>
        /// <param name="FileName">this is the name of the intermediate config file
        /// that will be created from the contents of the clsFieldDefs and its sub objects</param>
        [DispId(8)]
        bool Save(string FileName);

        /// <summary>
        /// Saves the set up configuration to an XML file and runs the report builder
        /// </summary>
        /// <param name="ConfigFileName">The fully qualified path of the XML configuration file to create.</param>
        /// <param name="appMgr">A dummy object that is passed in by the COM interop.</param>
        [DispId(9)]
        int RunReportBuilderEx(string ConfigFileName, AppMgr appMgr);

        #endregion
    }
}

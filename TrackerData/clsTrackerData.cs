using Ionic.Zip;
using log4net.Config;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

using TrackerData.Logging;

namespace TrackerData
{
    [System.Runtime.InteropServices.Guid("0901BAC7-7BD8-47BC-92B9-324409679EF7")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]

    ///<summary>
    ///Use this component to trace errors and feedbacks.
    ///Configure application with the ReportConfig tool provided with this component.
    ///</summary>
    public class clsTrackerData : ITrackerData
    {
        /// <summary>
        ///Type of actions that uses this component.
        ///</summary>
        public enum ActionType
        {
            /// <summary>
            ///Not defined
            ///</summary>
            [System.ComponentModel.Description("Not defined")]
            None = 0,

            /// <summary>
            ///Called by calling software to create a configuration file, to be read by ReportBuilder process:
            ///- Load this component, giving the full path of the base configuration file in FileName parameter,
            ///- Fill CallingSoftwareVersion, UserName, and UserEmail properties,
            ///- If needed, modify possible values of existing fields with SetFieldValues method,
            ///- Enable DeleteAfterUse property if you want the created configuration file to be deleted by ReportBuilder after it has read it,
            ///- Create the configuration file with Save method,
            ///- Run ReportBuilder with RunReportBuilder method.
            ///</summary>
            [System.ComponentModel.Description("Called by calling software to create a configuration file, to be read by ReportBuilder process:- Load this component, giving the full path of the base configuration file in FileName parameter,- Fill CallingSoftwareVersion, UserName, and UserEmail properties,- If needed, modify possible values of existing fields with SetFieldValues method,- Enable DeleteAfterUse property if you want the created configuration file to be deleted by ReportBuilder after it has read it,- Create the configuration file with Save method,- Run ReportBuilder with RunReportBuilder method.")]
            CreateConfig,

            /// <summary>
            ///Called by ReportBuider process:
            ///- Read Subject and Description properties to initialize window corresponding controls,
            ///- Read Fields property to fill window combos labels and items,
            ///- User updates window data,
            ///- Delete input config file if DeleteAfterUse property was enabled on CreateConfig action,
            ///- Update Subject and Description properties,
            ///- Call UpdateField method for each combo, to save user's choices,
            ///- Add clsFile object to Files property for each file selected by the user,
            ///- Save the report file with SaveReportMethod method,
            ///</summary>
            [System.ComponentModel.Description("Called by ReportBuider process:- Read Subject and Description properties to initialize window corresponding controls,- Read Fields property to fill window combos labels and items,- User updates window data,- Delete input config file if DeleteAfterUse property was enabled on CreateConfig action,- Update Subject and Description properties,- Call UpdateField method for each combo, to save user's choices,- Add clsFile object to Files property for each file selected by the user,- Save the report file with SaveReportMethod method,")]
            CreateReport,

            /// <summary>
            ///Called by TrackerSender process:
            ///- Create Zip file from AddFilesPatterns filled by CreateConfig action,
            ///- Read Connection properties to get available web servers adresses,
            ///- For each File object filled bt CreateReport action, and for the Zip file, upload to the web server,
            ///- Send report data to the web server with the ReportRequestParameters property.
            ///</summary>
            [System.ComponentModel.Description("Called by TrackerSender process:- Create Zip file from AddFilesPatterns filled by CreateConfig action,- Read Connection properties to get available web servers adresses,- For each File object filled bt CreateReport action, and for the Zip file, upload to the web server,- Send report data to the web server with the ReportRequestParameters property.")]
            SendReport,
        }

        private const string C_AppFilesPattern = "AppFilesPattern";
        private const string C_Code = "Code";
        private const string C_ConfigRootNode = "ReportConfig";
        private const string C_Connection = "Connection";
        private const string C_Connections = "Connections";
        private const string C_Description = "description";
        private const string C_Default = "Default";
        private const string C_Field = "Field";
        private const string C_File = "MeFile";
        private const string C_Files = "files";
        private const string C_FileList = "FileList";
        private const string C_FileName = "FileName";
        private const string C_FileSize = "Size";
        private const string C_Folder = "Folder";
        private const string C_NbDays = "NbDays";
        private const string C_FromName = "maintVersion";
        private const string C_FromVersion = "reportedVersion";
        private const string C_Label = "Label";
        private const string C_Name = "Name";
        private const string C_Pattern = "Pattern";
        private const string C_ProhibitedExtension = "ProhibitedExtension";
        private const string C_ProxyAdress = "ProxyAdress";
        private const string C_ProxyPort = "ProxyPort";
        private const string C_Recursive = "Recursive";
        private const string C_ReportRootNode = "BugReport";
        private const string C_Subject = "subject";
        private const string C_TimeStampParmName = "timestamp";
        private const string C_DeleteAfterUse = "DeleteAfterUse";
        private const string C_Url = "URL";
        private const string C_UrlUpload = "URLUpload";
        private const string C_UserName = "userName";
        private const string C_UserEmail = "userMail";
        private const string C_Value = "Value";
        private const string C_Version = "Version";
        private const string C_Visible = "Visible";
        private const string C_AppAttachedFilesParameters = "AppAttachedFilesParameters";
        private const string C_MaxAttachedFiles = "MaxAttachedFiles";
        private const string C_AttachedFileMaxSize = "AttachedFileMaxSize";
        private const string C_ZipFilePatternMaxSize = "ZipFilePatternMaxSize";
        private const string C_UploadTimeout = "UploadTimeout";

        /// <summary>
        /// 1024 × 1024 bytes, the unit for comparing the zip size with limits given in megabytes.
        /// </summary>
        private const int OneMegaByte = 1048576;
        /// <summary>
        /// Int32.MaxValue, so a pattern without a positive NbDays never filters files by age.
        /// </summary>
        private const int NbDaysDefaultValue = Int32.MaxValue;
        private const int MaxAttachedFiles = 3;
        private const int AttachedFileMaxSize = 30;
        private const int ZipAttachedFileMaxSize = 30;
        private const int UploadTimeout = 100;

        private XmlDocument _xmlDoc = new XmlDocument();
        private clsReport _Report = null;
        private List<clsFile> _Files = new List<clsFile>();
        private DateTime _ReportCreationDate = DateTime.MinValue;
        private ActionType _Action = ActionType.None;

        public clsTrackerData()
        {
            // The logger config is looked up next to this assembly rather than the host
            // executable, so COM hosts find it too.
            string localDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            LoadLogConfig(Path.Combine(localDir, "TrackerDataLogger.config"));
        }

        public clsTrackerData(ActionType Action)
            : this()
        {
            Console.WriteLine("clsTrackerData: Contructor 1");

            // Any action other than None aborts here because this overload has no file to load.
            // When COM usage is detected, Abort only logs, and construction continues with the
            // action left as None.
            if (Action != ActionType.None)
            {
                Abort("FileName parameter is required");
            }
            else
            {
                _Action = Action;

                // Always false here, since this branch is only reached when Action is None.
                if (Action != ActionType.None)
                {
                    TdataLogger.FileLogger.Info(string.Format("clsTrackerData {0} loaded for action \"{1}\".",
                                    clsConfig.Version, Action.ToString()));
                }
            }
        }

        public clsTrackerData(ActionType Action, string FileName)
            : this()
        {
            Console.WriteLine("clsTrackerData: Contructor 2");
            _Action = Action;

            string ErrMsg;
            if (CheckFile(FileName, Action, out ErrMsg))
            {
                TdataLogger.FileLogger.Info(string.Format("clsTrackerData {0} loaded for action \"{1}\" with file \"{2}\".",
                                clsConfig.Version, Action.ToString(), FileName));
            }
            else
            {
                TdataLogger.FileLogger.Error(string.Format("Error in clsTrackerData {0} - Action: \"{1}\", FileName: \"{2}\" - Error: {3}",
                        clsConfig.Version,
                        Action.ToString(),
                        FileName,
                        ErrMsg));
                throw new Exception(ErrMsg);
            }
        }

        private bool LoadLogConfig(string logConfigFileName)
        {
            if (!File.Exists(logConfigFileName))
            {
                // A missing logger config is ignored; log4net then stays unconfigured and logging
                // produces no output.
                return false;
            }
            XmlConfigurator.Configure(new FileInfo(logConfigFileName));
            return true;
        }

        #region public properties
        /// <summary>
        ///Type of action to do. Must be first property filled before to save configuration file. Values are:
        ///- CreateConfig: Called by calling software to create a configuration file, to be read by ReportBuilder process: 
        ///- CreateReport: Called by ReportBuider process: 
        ///- SendReport: Called by TrackerSender process: 
        ///</summary>
        public ActionType Action
        {
            set
            {
                _Action = value;
                TdataLogger.FileLogger.Info(string.Format("Action: {0}", _Action.ToString()));
            }
        }

        /// <summary>
        ///File name used for the configuration file to write or to read.
        ///</summary>
        public string FileName
        {
            set
            {
                // Setting FileName before Action makes CreateConfig the default action. Errors are
                // only logged and never thrown, unlike the two-argument constructor.
                if (_Action == ActionType.None)
                {
                    _Action = ActionType.CreateConfig;
                }
                string ErrMsg;
                if (CheckFile(value, _Action, out ErrMsg))
                {
                    TdataLogger.FileLogger.Info(string.Format("FileName: \"{0}\"", value));
                }
                else
                {
                    TdataLogger.FileLogger.Error(string.Format("Error on file: \"{0}\": {1}", value, ErrMsg));
                }
            }
        }
        private bool CheckFile(string FileName, ActionType Action, out string ErrMsg)
        {
            ErrMsg = null;
            if (string.IsNullOrEmpty(FileName))
            {
                ErrMsg = "FileName parameter can't be null";
            }
            else if (File.Exists(FileName))
            {
                // The file is loaded before the action-specific steps, because InitReport reads
                // Subject, Description and Fields from this document.
                _xmlDoc.Load(FileName);
                if (Action == ActionType.CreateReport)
                {
                    InitReport(ref _Report);
                }
                else if (Action == ActionType.SendReport)
                {
                    // The creation time becomes the timestamp parameter sent in
                    // ReportRequestParameters; otherwise it stays at DateTime.MinValue.
                    _ReportCreationDate = File.GetCreationTime(FileName);
                }
            }
            else
            {
                ErrMsg = string.Format("Can't find \"{0}\"", FileName);
            }

            return (string.IsNullOrEmpty(ErrMsg));
        }

        private bool UsedWithCOM
        {
            get
            {
                bool ret = true;
                string ExePath = null;
                try
                {
                    // When there is no managed entry assembly, as under a native COM host, this
                    // throws, the catch swallows it, and the result stays true.
                    ExePath = Assembly.GetEntryAssembly().Location;
                    ret = false;
                }
                catch (Exception)
                {
                }
                return ret;
            }
        }

        /// <summary>
        ///Version of the calling software. Mandatory for INI files created with ReportConfig 5.5 and earlier.
        ///</summary>
        public string CallingSoftware
        {
            get
            {
                return (GetFieldValue(C_FromName));
            }
        }

        /// <summary>
        ///Version of the calling software. Mandatory for CreateConfig action, obsolete and ignored for other actions.
        ///</summary>
        public string CallingSoftwareVersion
        {
            get
            {
                return (GetFieldValue(C_FromVersion));
            }
            set
            {
                SetFieldValue(C_FromVersion, value);
            }
        }

        /// <summary>
        ///User eMail. Optional for CreateConfig action, obsolete and ignored for other actions.
        ///</summary>
        public string UserEmail
        {
            get
            {
                return (GetFieldValue(C_UserEmail));
            }
            set
            {
                SetFieldValue(C_UserEmail, value);
            }
        }

        /// <summary>
        ///User name. Optional for CreateConfig action, obsolete and ignored for other actions.
        ///</summary>
        public string UserName
        {
            get
            {
                return (GetFieldValue(C_UserName));
            }
            set
            {
                SetFieldValue(C_UserName, value);
            }
        }
        /// <summary>
        ///Returns list of possible web servers to receive reports, with corresponding list of web servers to receive uploaded files.
        ///For SendReport action only.
        ///</summary>
        public List<clsConnection> GetConnections(string urlFile)
        {
            List<clsConnection> Servers = new List<clsConnection>();
            XmlDocument xmlConfig = new XmlDocument();
            try
            {
                xmlConfig.Load(urlFile);
            }
            catch (Exception ex)
            {
                Abort(string.Format("Error \"{0}\" when reading \"{1}\".", ex.Message, urlFile));
            }
            XmlNode Root;
            Root = xmlConfig.SelectSingleNode(C_Connections);
            if (Root == null)
            {
                Abort(string.Format("Root node \"{0}\" not found in \"{1}\".", C_Connections, urlFile));
                // Under COM, Abort only logs: no connection is returned.
                return Servers;
            }
            var ConnectionsList = Root.SelectNodes(C_Connection);
            if (ConnectionsList == null || ConnectionsList.Count == 0)
            {
                Abort(string.Format("No \"{0}\" node found under root node \"{1}\" in \"{2}\".", C_Connection, C_Connections, urlFile));
            }
            else
            {
                foreach (XmlNode Connection in ConnectionsList)
                {
                    if (GetText(Connection, C_Url) != null && GetText(Connection, C_UrlUpload) != null)
                    {
                        // Connections missing either URL are skipped silently, so the result can
                        // be empty even when Connection nodes exist.
                        Servers.Add(new clsConnection(GetText(Connection, C_Url), GetText(Connection, C_UrlUpload)));
                    }
                }
            }

            return (Servers);
        }

        /// <summary>
        ///If activated, Config file will be deleted after use. For CreateConfig action.
        ///</summary>
        public bool DeleteAfterUse
        {
            get
            {
                return (GetBool(C_DeleteAfterUse));
            }
            set
            {
                if (_Action == ActionType.CreateConfig)
                {
                    // Any existing node is removed first so the unique-node check in
                    // CreateUniqueNode doesn't reject the new value.
                    DeleteChilds(_RootNode, C_DeleteAfterUse);
                    CreateUniqueNode(_xmlDoc, _RootNode, C_DeleteAfterUse, GetTextFromBool(value));
                }
            }
        }
        /// <summary>
        ///Default subject of error report window. Optional for CreateConfig action, mandatory for CreateReport acton, ignored for SendReport action.
        ///</summary>
        public string Subject
        {
            get
            {
                return (GetText(C_Subject));
            }
            set
            {
                // In CreateReport the value goes only to the in-memory report; the XML config
                // keeps its original text, which is what the getter still returns.
                if (_Action == ActionType.CreateReport)
                    _Report.Subject = value;
                else
                {
                    DeleteChilds(_RootNode, C_Subject);
                    // A null value just removes the node, which clears the setting.
                    if (value != null)
                        CreateUniqueNode(_xmlDoc, _RootNode, C_Subject, value);
                }
            }
        }
        /// <summary>
        ///Default description of error report window. Optional for CreateConfig action, mandatory for CreateReport acton, ignored for SendReport action.
        ///</summary>
        public string Description
        {
            get
            {
                return (GetText(C_Description));
            }
            set
            {
                if (_Action == ActionType.CreateReport)
                    _Report.Description = value;
                else
                {
                    DeleteChilds(_RootNode, C_Description);
                    if (value != null)
                        CreateUniqueNode(_xmlDoc, _RootNode, C_Description, value);
                }
            }
        }

        /// <summary>
        ///List of available choices for user fields. Details are:
        ///For CreateReport action: List of all the fields, mandatory argument for SaveReport method.
        ///For SendReport action: List of fields user selected. This is a read-only property.
        ///For CreateConfig: does not apply, use AddAfield and SetFieldValues methods instead, to create this collection.
        ///</summary>
        public List<clsReportField> ReportFields
        {
            get
            {
                List<clsReportField> Fields = null;
                if (_Action == ActionType.SendReport)
                {
                    // For SendReport, each Field yields a code and value pair; missing children
                    // give null entries rather than being skipped.
                    XmlNodeList NodesList = GetNodes(C_Field);
                    if (NodesList != null)
                    {
                        Fields = new List<clsReportField>();
                        foreach (XmlNode Node in NodesList)
                        {
                            Fields.Add(new clsReportField(GetText(Node, C_Code), GetText(Node, C_Value)));
                        }
                    }
                }

                return (Fields);
            }
        }
        /// <summary>
        ///List of fields. Use for CreateConfig action, read-only.
        ///</summary>
        public List<clsField> Fields
        {
            get
            {
                List<clsField> ret = null;
                if (_Action != ActionType.SendReport)
                {
                    XmlNodeList FieldsList = GetNodes(C_Field);
                    if (FieldsList != null)
                    {
                        ret = new List<clsField>();
                        foreach (XmlNode FieldNode in FieldsList)
                        {
                            // Fields without both a Code and a Label are dropped from the list.
                            if (GetText(FieldNode, C_Code) != null && GetText(FieldNode, C_Label) != null)
                            {
                                clsField field = new clsField(GetText(FieldNode, C_Code), GetText(FieldNode, C_Label), GetBool(FieldNode, C_Visible));
                                XmlNodeList valueList = FieldNode.SelectNodes(C_Value);
                                if (valueList != null)
                                {
                                    field.Values = new List<clsValue>();
                                    foreach (XmlNode valueNode in valueList)
                                    {
                                        if (GetText(valueNode, C_Code) != null)
                                            field.Values.Add(new clsValue(GetText(valueNode, C_Code), GetBool(valueNode, C_Default)));
                                    }
                                }

                                ret.Add(field);
                            }
                        }
                    }
                }

                return (ret);
            }
        }

        /// <summary>
        ///Upload files timeout. For SendReport action.
		///Value in minutes. Default value is zip file upload timeout value.
        ///</summary>
        public int UploadTimout
        {
            get
            {
		
                int timeout = UploadTimeout;
                XmlNode Node = GetNode(C_UploadTimeout);
                if (Node != null && !string.IsNullOrEmpty(Node.InnerText))
                {
                    // A value that fails to parse leaves timeout at 0, not at the default, because
                    // TryParse writes its out parameter either way.
                    int.TryParse(Node.InnerText, out timeout);
                }

                return timeout;
            }
        }

        /// <summary>
        ///List of attachments. Details are:
        ///For CreateReport action: List of attachments selected by user.
        ///For SendReport action: List of attachments to upload. This is a read-only property.
        ///For CreateConfig: does not apply.
        ///</summary>
        public List<clsFile> GetFiles()
        {
            List<clsFile> Files = new List<clsFile>();
            if (_Action == ActionType.SendReport)
            {
                XmlNode FileListNode = GetNode(C_FileList);
                if (FileListNode != null)
                {
                    XmlNodeList NodesList = GetNodes(FileListNode, C_File);
                    if (NodesList != null)
                    {
                        foreach (XmlNode Node in NodesList)
                        {
                            Files.Add(new clsFile(GetText(Node, C_FileName),
                                                GetInt(Node, C_FileSize)));
                        }
                    }
                }
            }
            else if (_Action == ActionType.CreateReport)
            {
                // Returns the live internal list, so adding to it changes which files SaveReport
                // writes.
                Files = _Files;
            }
            return (Files);
        }
        /// <summary>
        ///Request parameters to sent to server. Uses Subject, Description and Fields, so internal values must be already updated by user.
        ///Spaces are kept, except for the first and last characters. Everything else is the responsibility of the user.
        ///For SendReport action only.
        ///</summary>
        public string ReportRequestParameters
        {
            get
            {
                string Params = "";
                // Seconds between the report file's creation time and 1970-01-01 in local time,
                // rounded with no decimals; a file created one day after that gives "86400".
                AddParameter(ref Params, C_TimeStampParmName, (_ReportCreationDate - new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime()).TotalSeconds.ToString("0"));
                AddParameter(ref Params, C_Subject, Subject);
                AddParameter(ref Params, C_Description, Description);
                if (ReportFields != null)
                {
                    foreach (clsReportField reportField in ReportFields)
                        AddParameter(ref Params, reportField.Code, reportField.Value);
                }

                var files = GetFiles();
                if (files.Count > 0)
                {
                    string filenames = "";
                    foreach (clsFile file in files)
                    {
                        // Each attachment is encoded as name@size followed by '|', so two files
                        // give "a.log@120|b.zip@4096|"; the trailing bar is kept.
                        filenames += $"{file.Name}@{file.Size.ToString()}|";
                    }

                    AddParameter(ref Params, C_Files, filenames);
                }

                return (Params);
            }
        }

        /// <summary>
        ///List of prohibited extensions: all files matching those extensions will be deleted by ReportBuilder process. For CreateConfig action only.
        ///</summary>
        public List<string> ProhibitedExtensions
        {
            get
            {
                List<string> ret = new List<string>();
                XmlNodeList nodeList = GetNodes(C_ProhibitedExtension);
                if (nodeList != null)
                {
                    foreach (XmlNode node in nodeList)
                        ret.Add(node.InnerXml.Replace("\r", "").Replace("\n", "").Trim());
                }

                return (ret);
            }
        }


        /// <summary>
        ///Gets all parameters for attachments, which are Zip file max size in MB, attachment max size in MB,
        ///maximum number of attachments, upload files timeout in ms.
        ///For SendReport action only.
        ///</summary>
        public clsAttachedFilesParameters AttachedFilesParameters
        {
            get
            {
                // With no AppAttachedFilesParameters node, every limit keeps its constant default.
                // With the node present, each missing or non-positive entry falls back separately.
                int AttachedFileMaxSize = ZipAttachedFileMaxSize;
                int MaxAttachedFiles = TrackerData.clsTrackerData.MaxAttachedFiles;
                int ZipFilePatternMaxSize = ZipAttachedFileMaxSize;
				int UploadTimeout = TrackerData.clsTrackerData.UploadTimeout;
                XmlNode Node = GetNode(C_AppAttachedFilesParameters);
                if (Node != null)
                {
                    AttachedFileMaxSize = GetInt(Node, C_AttachedFileMaxSize);
                    if (AttachedFileMaxSize <= 0)
                        AttachedFileMaxSize = TrackerData.clsTrackerData.AttachedFileMaxSize;
                    MaxAttachedFiles = GetInt(Node, C_MaxAttachedFiles);
                    if (MaxAttachedFiles <= 0)
                        MaxAttachedFiles = TrackerData.clsTrackerData.MaxAttachedFiles;
                    ZipFilePatternMaxSize = GetInt(Node, C_ZipFilePatternMaxSize);
                    if (ZipFilePatternMaxSize <= 0)
                        ZipFilePatternMaxSize = ZipAttachedFileMaxSize;
					UploadTimeout = GetInt(Node, C_UploadTimeout);
                    if (UploadTimeout <= 0)
                    {
                        UploadTimeout = TrackerData.clsTrackerData.UploadTimeout;
                    }
                }

                return new clsAttachedFilesParameters(ZipFilePatternMaxSize, AttachedFileMaxSize, MaxAttachedFiles, UploadTimeout);
            }
        }
        #endregion

        #region public methods

        /// <summary>
        ///Adds a field. For CreateConfig action only.
        ///Use SetFieldValue or SetFieldValues method afterwards to set (or change) the current value of the field (this value can't be set with this method).
        ///</summary>
        /// <param name="Field">The field to add</param>
        public void AddAField(clsField Field)
        {
            XmlNode FieldNode;
            FieldNode = CreateNode(_xmlDoc, _RootNode, C_Field);
            CreateUniqueNode(_xmlDoc, FieldNode, C_Code, Field.Code);
            CreateUniqueNode(_xmlDoc, FieldNode, C_Label, Field.Label);
            CreateUniqueNode(_xmlDoc, FieldNode, C_Visible, GetTextFromBool(Field.Visible));
            if (Field.Values != null)
            {
                XmlNode valueNode;
                foreach (clsValue Value in Field.Values)
                {
                    valueNode = CreateNode(_xmlDoc, FieldNode, C_Value);
                    CreateUniqueNode(_xmlDoc, valueNode, C_Code, Value.Code);
                    CreateUniqueNode(_xmlDoc, valueNode, C_Default, GetTextFromBool(Value.Default));
                }
            }
        }
        /// <summary>
        ///Set the current value of a field, and replace all possible configured values of a field.
        ///For CreateConfig action only.
        ///</summary>
        /// <param name="FieldCode">The field code</param>
        /// <param name="FieldValue">The new current value</param>
        public bool SetFieldValue(string FieldCode, string FieldValue)
        {
            // A single value at index 0, so it becomes both the only choice and the default.
            return (SetFieldValues(FieldCode, new string[] { FieldValue }, 0));
        }
        /// <summary>
        ///Set the current value of a field, and replace all possible configured values of a field, as well as update the index of the current value.
        ///For CreateConfig action only.
        ///Use GetFieldValues and GetFieldCurrentValueNumber methods if you don't want to update field's value configuration.
        ///</summary>
        /// <param name="FieldCode">The field code</param>
        /// <param name="FieldValues">List of the possible new values, with tabs (ASCII character #9) as separators</param>
        /// <param name="DefaultValueNumber">The index of the new current value</param>
        public bool SetFieldValues(string FieldCode, string FieldValues, int DefaultValueNumber)
        {
            // Splitting on tabs means an empty string becomes a single empty value, not an empty
            // list.
            return (SetFieldValues(FieldCode, FieldValues.Split('\t'), DefaultValueNumber));
        }

        /// <summary>
        ///Set the current value of a field, and replace all possible configured values of a field, as well as update the index of the current value.
        ///For CreateConfig action only.
        ///Use GetFieldValues and GetFieldCurrentValueNumber methods if you don't want to update field's value configuration.
        ///</summary>
        /// <param name="FieldCode">The field code</param>
        /// <param name="FieldValues">List of the possible new values</param>
        /// <param name="DefaultValueNumber">The index of the new current value</param>
        public bool SetFieldValues(string FieldCode, string[] FieldValues, int DefaultValueNumber)
        {
            TdataLogger.FileLogger.Info("Start SetFieldValues");
            TdataLogger.FileLogger.Info("FieldCode == " + FieldCode + Environment.NewLine
                + "FieldValues == " + string.Join(";", FieldValues) + Environment.NewLine
                + "DefaultValueNumber == " + DefaultValueNumber.ToString());
            string RetVal = null;
            XmlNodeList FieldsList = GetNodes(C_Field);
            XmlNode theFieldNode = null;
            for (int i = 0; FieldsList != null && i < FieldsList.Count && theFieldNode == null; i++)
            {
                if (GetText(FieldsList[i], C_Code) == FieldCode)
                    theFieldNode = FieldsList[i];
            }
            if (theFieldNode != null)
            {
                XmlNode ParentNode;
                XmlNodeList deletedValueNodes;
                deletedValueNodes = GetNodes(theFieldNode, C_Value);
                // Existing values are removed before the new list is written, so values are
                // replaced rather than merged. The selected nodes are listed first, since removing
                // a node ends the lazily read selection.
                foreach (XmlNode deletedValueNode in deletedValueNodes.Cast<XmlNode>().ToList())
                    deletedValueNode.ParentNode.RemoveChild(deletedValueNode);
                for (int i = 0; i <= FieldValues.GetUpperBound(0); i++)
                {
                    ParentNode = CreateNode(_xmlDoc, theFieldNode, C_Value);
                    CreateUniqueNode(_xmlDoc, ParentNode, C_Code, FieldValues[i]);
                    // Only the entry at DefaultValueNumber is flagged as default. An index outside
                    // the array leaves no value flagged as default.
                    CreateUniqueNode(_xmlDoc, ParentNode, C_Default, GetTextFromBool(i == DefaultValueNumber));
                }
            }
            else
            {
                RetVal = string.Format("SetFieldValues error: No field found with code \"{0}\".", FieldCode);
                TdataLogger.FileLogger.Error("Error SetFieldValues : " + RetVal);

                Abort(RetVal);
            }

            return string.IsNullOrEmpty(RetVal);
        }

        /// <summary>
        ///Add a file pattern to upload in the report bug. For CreateConfig action only.
        ///Example: "(report path)" "Files*.*" false.
        ///</summary>
        /// <param name="AppFilesPattern">The pattern to add</param>
		
        public void AddAnAppFilesPattern(clsAppFilesPattern AppFilesPattern)
        {
            XmlNode PatternNode;
            PatternNode = CreateNode(_xmlDoc, _RootNode, C_AppFilesPattern);
            CreateUniqueNode(_xmlDoc, PatternNode, C_Folder, AppFilesPattern.Folder);
            CreateUniqueNode(_xmlDoc, PatternNode, C_Pattern, AppFilesPattern.Pattern);
            CreateUniqueNode(_xmlDoc, PatternNode, C_Recursive, GetTextFromBool(AppFilesPattern.Recursive));
        }

        /// <summary>
        ///Internal use.
        ///</summary>
        public string RemoveAccents(string Buf)
        {
            // Splitting into base letters and combining marks, dropping the marks, then
            // recombining turns "é" into "e".
            string tmpResult = Buf.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();

            foreach (char caractere in tmpResult)
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(caractere) != System.Globalization.UnicodeCategory.NonSpacingMark)
                    sb.Append(caractere);
            }

            string result = sb.ToString().Normalize(NormalizationForm.FormC);

            return result;
        }
        /// <summary>
        ///Saves the configuration file for CreateConfig action.
        ///</summary>
        /// <param name="FileName">File name to save</param>
        public bool Save(string FileName)
        {
            try
            {
                _xmlDoc.Save(FileName);
                TdataLogger.FileLogger.Info(string.Format("Configuration file \"{0}\" was created.", FileName));
                return true;
            }
            catch (Exception ex)
            {
                TdataLogger.FileLogger.Error(string.Format("Configuration file \"{0}\" could not be created: \"{1}\"", FileName, ex.Message));
                return false;
            }
        }
        /// <summary>
        ///Saves the report file, for CreateReport action.
        ///All mandatory properties must be already filled: Subject, Description, and a clsReportField for each returned Field component.
        ///</summary>
        /// <param name="FileName">File name to save</param>
        public void SaveReport(string FileName)
        {
            XmlDocument doc = new XmlDocument();

            // The zip is built in the report's folder before serialization, so its size can be
            // recorded in the file list.
            clsFile ZipFile = CreateZipFileFromPatterns(FileName);
            //Ajout du fichier zip contenant les infos de debug
            SerializeReport(doc, _Report, ZipFile);
            doc.Save(FileName);
            TdataLogger.FileLogger.Info(string.Format("Report file \"{0}\" was created.", FileName));
        }

        public void UpdateReport(string FileName, string tempTracker)
        {
            XmlDocument doc = new XmlDocument();

            // if exists copy old zip before remove old report
            if (tempTracker != null)
                this.CopyZipFile(tempTracker, FileName);

            SerializeReport(doc, _Report, null);

            // remove old report
            if (File.Exists(FileName))
                File.Delete(FileName);

            // save new report
            doc.Save(FileName);
            TdataLogger.FileLogger.Info(string.Format("Report file \"{0}\" was created.", FileName));
        }

        private void CopyZipFile(string zipSource, string target)
        {
            var directoryInfo = Path.GetDirectoryName(zipSource);
            // Only the first file ending in DebugInfos.zip in the source folder is copied.
            // File.Copy throws if the target already exists.
            string zipFile = Directory.GetFiles(directoryInfo, string.Concat("*", "DebugInfos.zip")).FirstOrDefault();

            if (!string.IsNullOrWhiteSpace(zipFile) && File.Exists(zipFile))
            {
                File.Copy(zipFile, Path.Combine(Path.GetDirectoryName(target), Path.GetFileName(zipFile)));
            }


        }

        /// <summary>
        ///Opens a report file and returns its data, with the list of its attached files.
        ///</summary>
        /// <param name="FileName">File name to open</param>
        public clsReport OpenReport(string FileName, out List<clsFile> files)
        {
            XmlDocument doc = new XmlDocument();

            doc.Load(FileName);
            return (DeserializeReport(doc, FileName, out files));
        }

        private clsReport DeserializeReport(XmlDocument doc, string fileName, out List<clsFile> files)
        {
            InitReport(ref _Report);
            files = new List<clsFile>();
            var subject = doc.DocumentElement.SelectSingleNode(C_Subject);
            if (subject != null && !string.IsNullOrEmpty(subject.InnerText))
            {
                _Report.Subject = subject.InnerText;
            }

            var description = doc.DocumentElement.SelectSingleNode(C_Description);
            if (description != null && !string.IsNullOrEmpty(description.InnerText))
            {
                _Report.Description = description.InnerText;
            }
            var fields = doc.DocumentElement.SelectNodes(C_Field);
            if (fields != null)
            {
                foreach (XmlNode node in fields)
                {
                    // Assumes the first child of each Field is its code and the last is its value,
                    // which is the order SerializeReport writes.
                    UpdateField(node.FirstChild.InnerText, node.LastChild.InnerText);
                }
            }

            var fileList = doc.DocumentElement.SelectSingleNode(C_FileList);
            if (fileList != null)
            {
                foreach (XmlNode node in fileList.ChildNodes)
                {
                    // Stored names are file names only, so paths are rebuilt relative to the
                    // report file's folder. A non-numeric size throws here.
                    files.Add(new clsFile(Path.Combine(Path.GetDirectoryName(fileName), node.FirstChild.InnerText), long.Parse(node.LastChild.InnerText)));

                    // The debug zip replaces the whole _Files list rather than being appended, so
                    // only the zip is carried into the next serialization.
                    if (node.FirstChild.InnerText.EndsWith("DebugInfos.zip"))
                    {
                        _Files = new List<clsFile> { new clsFile(Path.Combine(Path.GetDirectoryName(fileName), node.FirstChild.InnerText), long.Parse(node.LastChild.InnerText)) };
                    }
                }
            }

            return _Report;
        }

        /// <summary>
        ///Get only report subject from a report file. For CreateReport action only.
        ///</summary>
        public static string DeserializeReportSubject(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            var subject = doc.DocumentElement.SelectSingleNode(C_Subject);
            if (subject != null && !string.IsNullOrEmpty(subject.InnerText))
                return subject.InnerText;
            else
                return string.Empty;
        }

        public void UpdateField(string Code, string Value)
        {
            clsReportField field = _Report.Fields.Find(g => g.Code == Code);
            if (field == null)
                Abort(string.Format("Can't find a field with code \"{0}\"", Code));
            else
                field.Value = Value;
        }

        /// <summary>
        /// Executes ReportBuilder.exe with parameters.
        /// se ValneTia.AppMgr en remplacement de ApplicationName car Cette actualisation permet désormais à un connecteur d'appeler
        /// la méthode List<clsFile> GetFiles() de cette dll avant le lancement du processus du TrackerSender
        /// </summary>
        /// <param name="ConfigFileName">Config ini file</param>
        /// <param name="appMgr">Application identification</param>
        /// <returns>-1 in case of failure</returns>
        public int RunReportBuilderEx(string ConfigFileName, ValneTia.AppMgr appMgr)
        {
            return RunReportBuilderEx(ConfigFileName, null, appMgr);
        }

        /// <summary>
        /// Executes ReportBuilder.exe with parameters.
        /// Added ExeFolderName parameter to get ReportBuilder folder from calling software.
        /// </summary>
        /// <param name="ConfigFileName">Config ini file</param>
        /// <param name="ExeFolderName">Folder where ReportBuilder.exe and TrackerSender.exe are installed</param>
        /// <param name="appMgr">Application identification</param>
        /// <returns>-1 in case of failure</returns>
        public int RunReportBuilderEx(string ConfigFileName, string ExeFolderName, ValneTia.AppMgr appMgr)
        {
            string ExeName = string.IsNullOrEmpty(ExeFolderName) ? clsConfig.ReportBuilderExeFullPath : Path.Combine(ExeFolderName, clsConfig.ReportBuilderExeName);
            var appName = appMgr.ApplicationName;
            // The config path is quoted to allow spaces, but the application name isn't, so a name
            // with spaces arrives as several arguments.
            Process p = RunProgram(ExeName, "\"" + ConfigFileName + "\" " + appName);
            // Returns the process id, or -1 when starting the process failed.
            return (p != null ? p.Id : -1);
        }

        #endregion

        #region private methods
        private XmlNode _RootNode
        {
            get
            {
                XmlNode ret = null;
                if (_xmlDoc != null)
                {
                    // SendReport documents have a BugReport root and all other actions use
                    // ReportConfig. Only CreateConfig creates a missing root, so for other actions
                    // a missing root yields null and any later lookup through it throws.
                    string docElement = _Action == ActionType.SendReport ? C_ReportRootNode : C_ConfigRootNode;
                    ret = _xmlDoc.SelectSingleNode(docElement);
                    if (ret == null && _Action == ActionType.CreateConfig)
                    {
                        ret = _xmlDoc.CreateElement(docElement);
                        _xmlDoc.AppendChild(ret);
                        // The declaration must come before the root element. It is inserted after
                        // the root is appended so the root already exists as the insertion point.
                        _xmlDoc.InsertBefore(_xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null), ret);
                    }
                }

                return (ret);
            }
        }
        private List<clsAppFilesPattern> Get_AppFilesPatterns()
        {
            List<clsAppFilesPattern> ret = null;
            XmlNodeList FilesPatternsList = GetNodes(C_AppFilesPattern);
            if (FilesPatternsList != null)
            {
                ret = new List<clsAppFilesPattern>();
                foreach (XmlNode AFilePatternNode in FilesPatternsList)
                {
                    int NbDays = GetInt(AFilePatternNode, C_NbDays);
                    if (NbDays <= 0)
                    {
                        NbDays = NbDaysDefaultValue;
                    }
                    string folder = GetExtendedFolderPath(GetText(AFilePatternNode, C_Folder));
                    ret.Add(new clsAppFilesPattern(folder,
                                                GetText(AFilePatternNode, C_Pattern),
                                                GetBool(AFilePatternNode, C_Recursive),
                                                NbDays));
                }
            }

            return (ret);
        }

        /// <summary>
        /// Determines if a folder path contains one or more environment variable(s)
        /// and replaces these variable(s) by their values
        /// </summary>
        /// <param name="folderName">
        /// The original folder path (can contain one or more environment variables eclosed by the percent character "%")
        /// </param>
        /// <returns>
        /// The folder path containing the value of the encountered variable(s);
        /// returns the original path if no variable is found.
        /// </returns>
        private string GetExtendedFolderPath(string folderName)
        {
            string returnPath = folderName;
            if (folderName.Contains('%'))
            {
                // Splitting on '%' makes the odd-numbered parts the variable names: "%TEMP%\Logs"
                // gives "", "TEMP", "\Logs". The flag flips for every part, empty ones included,
                // so "%%" pairs stay aligned.
                string[] parts = returnPath.Split('%');
                returnPath = string.Empty;
                bool variable = false;
                foreach (string s in parts)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        if (variable)
                        {
                            // An undefined or empty variable throws here rather than leaving the
                            // raw name in the path, so one bad pattern folder stops the whole
                            // pattern list from loading.
                            string val = System.Environment.GetEnvironmentVariable(s);
                            if (!string.IsNullOrEmpty(val))
                                returnPath += val;
                            else
                                throw new Exception(string.Format("Environment variable \"{0}\" used in path \"{1}\" not found.", s, folderName));
                        }
                        else
                            returnPath += s;
                    }
                    // Flipped even for empty parts, so a leading '%' makes the next part a
                    // variable name.
                    variable = !variable;
                }
            }
            if (folderName != returnPath)
                TdataLogger.FileLogger.Info("Path \"" + folderName + "\" converted to \"" + returnPath + "\"");
            return returnPath;
        }

        private DateTime GetDate(XmlNode father, string name)
        {
            DateTime ret = DateTime.MinValue;
            if (father[name] != null)
            {
                // Reads the NbDays node whatever name is passed, so the name only decides whether
                // parsing happens at all.
                string text = GetText(father, C_NbDays);
                DateTime.TryParse(text, out ret);
            }

            return ret;
        }

        private int GetInt(string Name)
        {
            return (GetInt(_RootNode, Name));
        }
        private int GetInt(XmlNode Father, string Name)
        {
            // Returns -1 for a missing node and 0 when the text isn't a valid integer. Callers
            // treat anything at or below zero as "use the default".
            int ret = -1;
            string Buf = GetText(Father, Name);
            if (Buf != null)
                Int32.TryParse(Buf, out ret);
            return (ret);
        }
        private bool GetBool(string Name)
        {
            return (GetBool(_RootNode, Name));
        }
        private bool GetBool(XmlNode Father, string Name)
        {
            string Buf = GetText(Father, Name);
            // Only "true" in any case, with surrounding space, counts as true; missing or any
            // other text is false.
            return (Buf != null && Buf.Trim().ToLower() == "true");
        }
        private string GetText(string Name)
        {
            return (GetText(_RootNode, Name));
        }
        private string GetText(XmlNode Father, string Name)
        {
            string ret = null;
            XmlNode Node = GetNode(Father, Name);
            if (Node != null && Node.InnerText != null)
                ret = GetLines(Node.InnerText);
            return (ret);
        }
        private XmlNode GetNode(string Name)
        {
            return GetNode(_RootNode, Name);
        }
        private XmlNodeList GetNodes(string Name)
        {
            return GetNodes(_RootNode, Name);
        }
        private XmlNode GetNode(XmlNode Father, string Name)
        {
            // SelectSingleNode on a null parent throws, which happens whenever _RootNode could not
            // be resolved.
            return (Father.SelectSingleNode(Name));
        }
        private XmlNodeList GetNodes(XmlNode Father, string Name)
        {
            try
            {
                return (Father.SelectNodes(Name));
            }
            catch (Exception ex)
            {
                // Invalid XPath names return null instead of throwing, and callers treat null as
                // "no nodes".
                Debug.WriteLine(ex.Message + " " + ex.InnerException?.Message);
                return (null);
            }
        }
        private XmlNode CreateNode(XmlDocument Doc, XmlNode Father, string Name)
        {
            return (CreateNode(Doc, Father, Name, null, false));
        }
        private XmlNode CreateNode(XmlDocument Doc, XmlNode Father, string Name, string Text)
        {
            return (CreateNode(Doc, Father, Name, Text, false));
        }
        private XmlNode CreateUniqueNode(XmlDocument Doc, XmlNode Father, string Name)
        {
            return (CreateNode(Doc, Father, Name, null, true));
        }
        private XmlNode CreateUniqueNode(XmlDocument Doc, XmlNode Father, string Name, string Text)
        {
            return (CreateNode(Doc, Father, Name, Text, true));
        }
        private XmlNode CreateNode(XmlDocument Doc, XmlNode Father, string Name, string Text, bool Unique)
        {
            XmlNode Node = null;
            // A duplicate under the same parent aborts instead of adding a second element. Under
            // COM, null is returned instead.
            if (Unique && Father.SelectSingleNode(Name) != null)
                Abort(string.Format("Duplicate detected while creating unique node \"{0}\" in node \"{1}\"", Name, Father.Name));
            else
            {
                Node = Doc.CreateElement(Name);
                // Assigning null InnerText leaves the element empty, so optional values still
                // produce their tag.
                Node.InnerText = Text;
                Father.AppendChild(Node);
            }

            return (Node);
        }
        private void DeleteChilds(XmlNode Father, string NodesName)
        {
            XmlNodeList NodesList = Father.SelectNodes(NodesName);
            if (NodesList != null)
            {
                foreach (XmlNode Node in NodesList)
                    Father.RemoveChild(Node);
            }
        }
        private void InitReport(ref clsReport Rep)
        {
            string MissingNode = null;
            Rep = new clsReport();
            // Both checks run before aborting, so when both nodes are missing only the subject is
            // reported.
            if (string.IsNullOrEmpty(this.Description)) MissingNode = C_Description;
            else Rep.Description = this.Description;
            if (string.IsNullOrEmpty(this.Subject)) MissingNode = C_Subject;
            else Rep.Subject = this.Subject;
            Rep.Fields = new List<clsReportField>();
            if (Fields != null)
            {
                foreach (clsField field in Fields)
                {
                    string DefaultValue = "";
                    if (field.Values != null && field.Values.Count != 0)
                    {
                        // A field's default value is the first value flagged Default; otherwise it
                        // is its first value, and it is "" when there are no values.
                        clsValue defValue = field.Values.Find(g => g.Default);
                        if (defValue != null)
                            DefaultValue = defValue.Code;
                        else
                            DefaultValue = field.Values[0].Code;
                    }
                    Rep.Fields.Add(new clsReportField(field.Code, DefaultValue));
                }
            }
            if (MissingNode != null)
                Abort(string.Format("\"{0}\" node is missing in configuration file.", MissingNode));
        }

        private void SerializeReport(XmlDocument Doc, clsReport Data, clsFile ZipFile)
        {
            XmlNode RootNode;
            RootNode = Doc.CreateElement(C_ReportRootNode);
            ((XmlElement)RootNode).SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            ((XmlElement)RootNode).SetAttribute("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
            Doc.AppendChild(RootNode);
            Doc.InsertBefore(Doc.CreateXmlDeclaration("1.0", "utf-8", null), RootNode);

            XmlNode AFieldNode;
            XmlNode FileListNode;
            XmlNode AFileNode;

            CreateUniqueNode(Doc, RootNode, C_Subject, Data.Subject);
            CreateUniqueNode(Doc, RootNode, C_Description, Data.Description);
            if (Data.Fields != null)
            {
                foreach (clsReportField field in Data.Fields)
                {
                    AFieldNode = CreateNode(Doc, RootNode, C_Field);
                    CreateUniqueNode(Doc, AFieldNode, C_Code, field.Code);
                    CreateUniqueNode(Doc, AFieldNode, C_Value, field.Value);
                }

            }

            // The zip is appended to the shared _Files list, so serializing twice in the same
            // instance lists it twice.
            if (ZipFile != null)
                _Files.Add(ZipFile);
            if (_Files.Count != 0)
            {
                FileListNode = CreateUniqueNode(Doc, RootNode, C_FileList);
                foreach (clsFile file in _Files)
                {
                    AFileNode = CreateNode(Doc, FileListNode, C_File);
                    CreateUniqueNode(Doc, AFileNode, C_FileName, System.IO.Path.GetFileName(file.Name));
                    CreateUniqueNode(Doc, AFileNode, C_FileSize, file.Size.ToString());
                }
                // The timeout is written only when there are attachments, because it concerns
                // uploads alone.
                CreateNode(Doc, RootNode, C_UploadTimeout, AttachedFilesParameters.UploadTimeout.ToString());
            }

        }

        private clsFile CreateZipFileFromPatterns(string ReportFileName)
        {
            clsFile ZipFile = null;
            List<clsAppFilesPattern> AppFilesPatterns = Get_AppFilesPatterns();
            if (AppFilesPatterns != null)
            {
                Ionic.Zip.ZipFile zipFile = new Ionic.Zip.ZipFile(string.Format("{0}\\{1}", new DirectoryInfo(ReportFileName).Parent.FullName, clsConfig.AppZipFileName));
                foreach (clsAppFilesPattern Pattern in AppFilesPatterns)
                {
                    List<string> TryFoldersList = new List<string>();
                    string AbsolutePath;

                    if (IsRelative(Pattern.Folder))
                    {
                        string exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        TryFoldersList.Add(Path.Combine(exeFolder, Pattern.Folder));
                        string currentFolder = Directory.GetCurrentDirectory();
                        if (currentFolder != exeFolder)
                            TryFoldersList.Add(Path.Combine(currentFolder, Pattern.Folder));
                    }
                    else
                        TryFoldersList.Add(Pattern.Folder);
                    AbsolutePath = null;
                    foreach (string TryFolder in TryFoldersList)
                        if (AbsolutePath == null && Directory.Exists(TryFolder))
                            AbsolutePath = TryFolder;
                    if (AbsolutePath == null)
                    {
                        foreach (string TryFolder in TryFoldersList)
                            TdataLogger.FileLogger.Info(string.Format("Folder \"{0}\" not found.", TryFolder));
                    }
                    else
                    {
                        try
                        {
                            string[] filesToAdd = Directory.GetFiles(AbsolutePath, Pattern.Pattern, Pattern.Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                            List<string> filesToUpdate = new List<string>(); ;
                            foreach (var item in filesToAdd)
                            {
                                FileInfo info = new FileInfo(item);
                                // Keeps files last written within NbDays whole days. The default
                                // NbDays of Int32.MaxValue lets every file through, because
                                // TimeSpan.Days can't exceed it.
                                if (!(DateTime.Now.Subtract(info.LastWriteTime).Days > Pattern.NbDays))
                                {
                                    filesToUpdate.Add(item);
                                }
                            }

                            // UpdateFiles adds or replaces entries by path, so a file matched by
                            // two patterns ends up in the zip only once.
                            zipFile.UpdateFiles(filesToUpdate);
                        }
                        catch (Exception Ex)
                        {
                            TdataLogger.FileLogger.Error(string.Format("Unable to add files \"{0}\\{1}\" to \"{2}\"\r\nError detected: {3}",
                                AbsolutePath,
                                Pattern.Pattern,
                                zipFile.Name,
                                Ex.Message));
                        }
                    }
                }
                // An empty archive is never saved, so no zip file is created and the method
                // returns null.
                if (zipFile.Count != 0)
                {
                    try
                    {
                        zipFile.Save();
                    }
                    catch (Exception Ex)
                    {
                        TdataLogger.FileLogger.Error(string.Format("Unable to save \"{0}\"\r\nError detected: {1}",
                            zipFile.Name,
                            Ex.Message));
                    }

                    // Checked on disk rather than trusting Save, because a failed save is only
                    // logged above.
                    if (File.Exists(zipFile.Name))
                    {
                        FileInfo info = new FileInfo(zipFile.Name);
                        // Integer division rounds down to whole megabytes, so a 30.9 MB zip counts
                        // as 30 and passes a 30 MB limit.
                        long MegaSizeZipFile = info.Length / OneMegaByte;
                        if (MegaSizeZipFile <= AttachedFilesParameters.ZipFilePatternMaxSize)
                        {
                            ZipFile = new clsFile(info.Name, info.Length);
                        }
                        else
                        {
                            TdataLogger.FileLogger.Info($"The zip file {info.Name} size {MegaSizeZipFile} MB exceed the size limit {AttachedFilesParameters.ZipFilePatternMaxSize} MB");

                            // Delete zip file if exceed size limit
                            try
                            {
                                // An oversized zip is removed so it isn't picked up as an
                                // attachment later; the report is then saved without a zip entry.
                                File.Delete(info.FullName);
                            }
                            catch
                            {
                                TdataLogger.FileLogger.Error($"An error occured while removing zip file {info.Name}");
                            }
                        }
                    }
                }
                // Disposed on every path that created it, including when nothing was saved.
                if (zipFile != null)
                    zipFile.Dispose();
            }

            return (ZipFile);
        }

        private void AddParameter(ref string Params, string Name, string Value)
        {
            // Null values are skipped entirely, so a missing subject or description produces no
            // parameter at all.
            if (Value != null)
            {
                if (Params.Length != 0)
                    Params += "&";
                // Spaces must be kept, except for the first and last characters. Everything else is the responsibility of the user.
                Params += Name + "=" + Value.Trim().Replace('&', '*');
            }
        }
        private string GetLines(string Lines)
        {
            string ret = null;
            // Tabs are removed and CRLF becomes a single CR before splitting, so Windows and old
            // Mac line breaks split the same way. Lone LF characters are not split.
            string[] Buf = Lines.Trim().Replace("\t", "").Replace("\r\n", "\r").Split('\r');
            for (int i = Buf.GetLowerBound(0); i <= Buf.GetUpperBound(0); i++)
            {
                // Blank lines are kept as empty entries joined by "\n", except that a newline is
                // never added while the result is still empty. A leading blank line therefore
                // disappears.
                if (string.IsNullOrEmpty(ret))
                    ret = "";
                else
                    ret += "\n";
                if (Buf[i].Trim().Length != 0)
                    ret += Buf[i].Trim();
            }

            return (ret);
        }
        private string GetTextFromBool(bool Value)
        {
            return (Value ? "True" : "False");
        }
        private Process RunProgram(string Name)
        {
            return (RunProgram(Name, null));
        }
        private Process RunProgram(string Name, string Params)
        {
            string Msg = null;
            Process p;
            try
            {
                // Any start failure is caught and logged, and the method returns null instead of
                // throwing.
                p = Process.Start(Name, Params);
            }
            catch (Exception Err)
            {
                Msg = string.Format("Couldn't start \"{0}\" with params \"{1}\" because of error \"{2}\"", Name, Params, Err.Message);
                p = null;
            }
            if (!string.IsNullOrEmpty(Msg))
                TdataLogger.FileLogger.Error(Msg);
            else
                TdataLogger.FileLogger.Info(string.Format("\"{0}\" started with params \"{1}\".", Name, Params));

            return (p);
        }
        private string GetFieldValue(string FieldName)
        {
            string RetVal = null;
            // Throws when Fields is null, which happens for SendReport or when no Field nodes can
            // be read.
            clsField field = Fields.Find(g => g.Code == FieldName);
            // For the value fields it returns the first value's code, regardless of its Default
            // flag.
            if (field != null && field.Values != null && field.Values.Count != 0 && field.Values[0] != null)
                RetVal = field.Values[0].Code;
            return (RetVal);
        }
        private bool IsRelative(string FolderName)
        {
            // A path counts as absolute when its second character is a colon or it starts with a
            // double backslash; everything else, including a single leading backslash and an empty
            // string, counts as relative and is resolved against the assembly folder first, then
            // the current directory.
            return (FolderName.Length > 1 && FolderName.Substring(1, 1) == ":" || FolderName.StartsWith(@"\\")) == false;
        }

        private void Abort(string Msg)
        {
            // Under COM, failures are only logged as warnings and execution continues past the
            // Abort call. Callers must therefore cope with whatever null or partial state follows.
            if (UsedWithCOM)
                TdataLogger.FileLogger.Warn(Msg);
            else
            {
                TdataLogger.FileLogger.Error("[Fatal Error] " + Msg);
                throw new Exception(Msg);
            }
        }
        #endregion
    }
}

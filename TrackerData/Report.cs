/*
 * Holds the content of one report: a subject, a description, a list of code and value fields, and
 * a list of server connections.
 */
using System;
using System.Collections.Generic;

namespace TrackerData
{
    public class clsReport
    {
        public List<clsConnection> Connections;
        public String Subject;
        public String Description;
        public List<clsReportField> Fields;
    }

    public class clsReportField
    {
        public String Code;
        public String Value;

        public clsReportField(String Code, String Value)
        {
            this.Code = Code;
            this.Value = Value;
        }
    }
}

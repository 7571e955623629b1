namespace TrackerData
{
    using System.Collections.Generic;

    /// <summary>
    /// A report field: its code, display label, visibility and the list of allowed values, which
    /// starts out empty.
    /// </summary>
    public class clsField
    {
        public string Code;
        public string Label;
        public bool Visible;
        public List<clsValue> Values;

        public clsField(string Code, string Label, bool Visible)
        {
            this.Code = Code;
            this.Label = Label;
            this.Visible = Visible;
            Values = new List<clsValue>();
        }
    }
}

/*
 * Holds a five-part version (major, minor, build, prototype, patch number) and renders it as
 * dotted strings of three, four or five parts, each longer form built by appending to the shorter
 * one. It can be built from five integers, from a System.Version (Revision becomes Prototype, and
 * the patch number is zero), or from a dotted string of exactly five integers; Parse and TryParse
 * wrap that string constructor. The > and < operators compare field by field from Major down to
 * PatchNumber, so the first field that differs decides.
 */
using System;

namespace SoftwareUpgrade.BusinessObject.Versionning
{
    class BoExtendedAppVersion
    {
        #region public properties
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Prototype { get; set; }
        public int PatchNumber { get; set; }
        #endregion

        #region public methods
        public string GetVersionOnThreeDigits()
        {
            // Each int is concatenated with the "." separator, e.g. Major 2, Minor 1, Build 7
            // gives "2.1.7".
            return Major + versionSeparator + Minor + versionSeparator + Build;
        }

        public string GetVersionOnFourDigits()
        {
            return GetVersionOnThreeDigits() + versionSeparator + Prototype;
        }

        public string GetExtendedVersion()
        {
            // The five-part form, e.g. "2.1.7.3.4", is the format the string constructor accepts,
            // so this output can be read back with Parse.
            return GetVersionOnFourDigits() + versionSeparator + PatchNumber;
        }
        #endregion

        #region private const
        private const string versionSeparator = ".";
        #endregion

        #region constructors
        public BoExtendedAppVersion(int major, int minor, int build, int proto, int patchNumber)
        {
            this.Major = major;
            this.Minor = minor;
            this.Build = build;
            this.Prototype = proto;
            this.PatchNumber = patchNumber;
        }

        /// <summary>
        /// Version.Build and Version.Revision are -1 when the Version was created with fewer
        /// components, and those -1 values are copied as they are.
        /// </summary>
        public BoExtendedAppVersion(Version version)
        {
            this.Major = version.Major;
            this.Minor = version.Minor;
            this.Build = version.Build;
            this.Prototype = version.Revision;
            this.PatchNumber = 0;
        }

        public BoExtendedAppVersion(string fiveDigitsVersion)
        {
            string[] versionElements = fiveDigitsVersion.Split('.');
            if (versionElements.Length != 5)
                throw new ArgumentException("Invalid ExtendedVersion format", "fiveDigitsVersion");

            this.Major = Int32.Parse(versionElements[0]);
            this.Minor = Int32.Parse(versionElements[1]);
            this.Build = Int32.Parse(versionElements[2]);
            this.Prototype = Int32.Parse(versionElements[3]);
            this.PatchNumber = Int32.Parse(versionElements[4]);
        }
        #endregion

        #region parse & tryparse methods
        public static BoExtendedAppVersion Parse(string fiveDigitsVersion)
        {
            return new BoExtendedAppVersion(fiveDigitsVersion);
        }

        /// <summary>
        /// Catches every exception from the constructor, including a null or malformed string, and
        /// reports it as false with value set to null.
        /// </summary>
        public static bool TryParse(string fiveDigitsVersion, out BoExtendedAppVersion value)
        {
            try
            {
                value = new BoExtendedAppVersion(fiveDigitsVersion);
                return true;
            }
            catch
            {
                value = null;
                return false;
            }
        }
        #endregion

        #region operators redefinition
        /// <summary>
        /// Lexicographic comparison, e.g. 1.2.0.0.0 &gt; 1.1.9.9.9 is true because Minor 2 beats 1
        /// before later fields are looked at; all five fields equal returns false. A null operand
        /// throws.
        /// </summary>
        public static bool operator >(BoExtendedAppVersion version1, BoExtendedAppVersion version2)
        {
            if (version1.Major > version2.Major)
                return true;
            if (version1.Major < version2.Major)
                return false;
            if (version1.Minor > version2.Minor)
                return true;
            if (version1.Minor < version2.Minor)
                return false;
            if (version1.Build > version2.Build)
                return true;
            if (version1.Build < version2.Build)
                return false;
            if (version1.Prototype > version2.Prototype)
                return true;
            if (version1.Prototype < version2.Prototype)
                return false;
            if (version1.PatchNumber > version2.PatchNumber)
                return true;
            return false;
        }

        /// <summary>
        /// Mirror of the &gt; operator: for example, 1.1.9.9.9 &lt; 1.2.0.0.0 is true. When neither
        /// &gt; nor &lt; holds, all five fields are equal.
        /// </summary>
        public static bool operator <(BoExtendedAppVersion version1, BoExtendedAppVersion version2)
        {
            if (version1.Major < version2.Major)
                return true;
            if (version1.Major > version2.Major)
                return false;
            if (version1.Minor < version2.Minor)
                return true;
            if (version1.Minor > version2.Minor)
                return false;
            if (version1.Build < version2.Build)
                return true;
            if (version1.Build > version2.Build)
                return false;
            if (version1.Prototype < version2.Prototype)
                return true;
            if (version1.Prototype > version2.Prototype)
                return false;
            if (version1.PatchNumber < version2.PatchNumber)
                return true;
            return false;
        }
        #endregion
    }
}

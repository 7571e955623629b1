/*
 * Represents a dotted version of four or five integers (major, minor, build, prototype, optional
 * patch number) and provides parsing, output as three, four or five parts, and ordering. The
 * string constructor validates and splits the text; Parse and TryParse wrap it. The updater uses
 * the four-part text to match patches to the installed product and the operators to decide whether
 * a patch is newer.
 */
using System;
using System.Text.RegularExpressions;

namespace SoftwareUpdater
{
    internal class ExtendedAppVersion
    {
        #region Fields

        private const string versionSeparator = ".";

        #endregion

        #region Properties

        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Prototype { get; set; }
        /// <summary>
        /// Zero when the source text had only four parts or when the version was built from
        /// System.Version.
        /// </summary>
        public int PatchNumber { get; set; }

        #endregion

        #region Constructors

        public ExtendedAppVersion(int major, int minor, int build, int proto, int patchNumber)
        {
            Major = major;
            Minor = minor;
            Build = build;
            Prototype = proto;
            PatchNumber = patchNumber;
        }

        /// <summary>
        /// System.Version reports -1 for Build and Revision when they were not given, as in new
        /// Version(1, 2); those -1 values are copied as they are.
        /// </summary>
        public ExtendedAppVersion(Version version)
        {
            Major = version.Major;
            Minor = version.Minor;
            Build = version.Build;
            Prototype = version.Revision;
            PatchNumber = 0;
        }

        public ExtendedAppVersion(string Version)
        {
            Regex regVersionNoPatch = new Regex(@"^\d+\.\d+\.\d+\.\d+$");
            Regex regExtVersion = new Regex(@"^\d+\.\d+\.\d+\.\d+\.\d+$");
            if (!(regExtVersion.IsMatch(Version) || regVersionNoPatch.IsMatch(Version)))
            {
                throw new ArgumentException(
                    "ExtendedAppVersion error: Bad version format. Must be (Major).(minor).(build).(prototype) or (Major).(minor).(build).(prototype).(patch)");
            }
            var versions = Version.Split('.');
            Major = int.Parse(versions[0]);
            Minor = int.Parse(versions[1]);
            Build = int.Parse(versions[2]);
            Prototype = int.Parse(versions[3]);
            if(versions.Length == 5)
                PatchNumber = int.Parse(versions[4]);
            else
                PatchNumber = 0;
        }

        #endregion

        /// <summary>
        /// Example: 2.1.0.7.3 gives "2.1.0".
        /// </summary>
        public string GetVersionOnThreeDigits()
        {
            return Major + versionSeparator + Minor + versionSeparator + Build;
        }

        public string GetVersionOnFourDigits()
        {            
            return this.GetVersionOnThreeDigits() + versionSeparator + Prototype;
        }

        public string GetExtendedVersion()
        {
            return this.GetVersionOnFourDigits() + versionSeparator + PatchNumber;            
        }

        #region Parsing

        public static ExtendedAppVersion Parse(string Version)
        {
            return new ExtendedAppVersion(Version);
        }

        /// <summary>
        /// Catches every exception from the constructor, so a null string, a bad format or an
        /// overflowing part all return false and set value to null.
        /// </summary>
        public static bool TryParse(string Version, out ExtendedAppVersion value)
        {
            try
            {
                value = new ExtendedAppVersion(Version);
                return true;
            }
            catch 
            {
                value = null;
                return false;
            }
        }

        #endregion
        #region Comparison

        /// <summary>
        /// Compares part by part from Major down to PatchNumber, and the first part that differs
        /// decides. Example: 2.1.0.7.3 &gt; 2.1.0.7.2 is true, but 2.1.0.7.3 &gt; 2.1.1.0.0 is
        /// false. Equal versions give false here and in &lt;. == is not overloaded, so it compares
        /// references. A null operand throws NullReferenceException.
        /// </summary>
        public static bool operator >(ExtendedAppVersion version1, ExtendedAppVersion version2)
        {
            if (version1.Major != version2.Major) return version1.Major > version2.Major;
            if (version1.Minor != version2.Minor) return version1.Minor > version2.Minor;
            if (version1.Build != version2.Build) return version1.Build > version2.Build;
            if (version1.Prototype != version2.Prototype) return version1.Prototype > version2.Prototype;
            if (version1.PatchNumber > version2.PatchNumber) return true;            

            return false;
        }

        public static bool operator <(ExtendedAppVersion version1, ExtendedAppVersion version2)
        {
            if (version1.Major != version2.Major) return version1.Major < version2.Major;
            if (version1.Minor != version2.Minor) return version1.Minor < version2.Minor;
            if (version1.Build != version2.Build) return version1.Build < version2.Build;
            if (version1.Prototype != version2.Prototype) return version1.Prototype < version2.Prototype;
            if (version1.PatchNumber < version2.PatchNumber) return true;
            
            return false;
        }

        #endregion

        public override string ToString()
        {
            return GetExtendedVersion();
        }
    }
}

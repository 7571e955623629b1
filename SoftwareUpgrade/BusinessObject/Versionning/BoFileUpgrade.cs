/*
 * Describes an upgrade file that carries both a five-part extended version and a System.Version,
 * both set from one dotted string by SetFullVersionStr. It also holds the release-note size, a
 * commercial-patch flag and a patch level.
 */
using System;

using SoftwareUpgrade.BusinessObject.Enums;

namespace SoftwareUpgrade.BusinessObject.Versionning
{
    internal class BoFileUpgrade : BoVersionningUpgradeBase
    {
        #region private properties
        protected Version _version;
        protected BoExtendedAppVersion extendedVersion;
        #endregion

        #region public override methods
        public override Version Version
        {
            get
            {
                return _version;
            }
        }

        public BoExtendedAppVersion ExtendedAppVersion
        {
            get
            {
                return extendedVersion;
            }
        }

        /// <summary>
        /// Parses the full string into the extended version, then cuts it at the last dot to build
        /// the four-part Version, e.g. "3.2.1.0.5" gives 3.2.1.0. Any exception gives false.
        /// </summary>
        public bool SetFullVersionStr(string version)
        {
            try
            {
                extendedVersion = new BoExtendedAppVersion(version);
                _version = new System.Version(version.Substring(0, version.LastIndexOf('.')));
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        public long ReleaseNoteFileSize { get; set; }
        public bool IsCommercialPatch { get; set; }
        public PatchLevels PatchLevel { get; set; }
    }
}

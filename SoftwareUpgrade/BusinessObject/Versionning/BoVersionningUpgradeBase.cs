using System;
using System.IO;
using SoftwareUpgrade.BusinessObject.Upgrade;

namespace SoftwareUpgrade.BusinessObject.Versionning
{
    /// <summary>
    /// Base for upgrade entries; subclasses supply Version while file, checksum and release-note
    /// details are plain settable properties.
    /// </summary>
    internal abstract class BoVersionningUpgradeBase
    {
        protected BoVersionningUpgradeBase()
        {
        }

        /// <summary>
        /// Path plus filename of release notes .txt file on server
        /// </summary>
        public string ReleaseNotesFilePath { get; set; }
        
        /// <summary>
        /// MD5 Checksum of release notes file
        /// </summary>
        public string ReleaseNotesChecksum { get; set; }

        public abstract Version Version { get; }
        
        /// <summary>
        /// Path plus filename of file on server of major upgrade
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Size in bytes of file on server of major upgrade
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// Only the filename
        /// </summary>
        public string FileName
        {
            // Derived on every read from FilePath, so it stays in step when FilePath changes; a
            // null FilePath yields null.
            get { return Path.GetFileName(FilePath); }
        }

		/// <summary>
		/// Criticity Level of upgrade
		/// </summary>
		public VersionningCriticityLevel Criticity { get; set; }

        /// <summary>
        /// MD5 Checksum of file
        /// </summary>
        public string FileChecksum { get; set; }

		/// <summary>
		/// Installation parameters to use
		/// </summary>
		public string Params { get; set; }
    }
}

/*
 * Holds the version data for setup-based upgrades. A major upgrade carries a single target version
 * and owns a list of minor upgrades. Each minor upgrade keeps its start and end versions and a
 * reference back to its parent major upgrade. Every string setter parses with System.Version and
 * returns false instead of throwing, leaving the field unchanged on failure.
 */
using System;
using System.Collections.Generic;
using SoftwareUpgrade.BusinessObject.Upgrade;

namespace SoftwareUpgrade.BusinessObject.Versionning
{
    internal class BoMajorUpgrade : BoVersionningUpgradeBase
    {
        protected System.Version _version;
        protected List<BoMinorUpgrade> _listMinorUpgrade = new List<BoMinorUpgrade>();

        public bool SetFullVersionStr(string v)
        {
            try
            {
                _version = new System.Version(v);
                return true;
            }
            catch
            {
                return false;
            }
        }
        public override System.Version Version
        {
            get { return _version; }
        }
        public List<BoMinorUpgrade> MinorUpgradeList { get { return _listMinorUpgrade; } }
    }

    internal class BoMinorUpgrade : BoVersionningUpgradeBase
    {
        protected BoMajorUpgrade _majorUpgradeParent;
        protected System.Version _versionStart;
        protected System.Version _versionEnd;

        /// <summary>
        /// The parent is only stored here; the caller adds this instance to parent.MinorUpgradeList
        /// separately.
        /// </summary>
        public BoMinorUpgrade(BoMajorUpgrade parent)
        {
            _majorUpgradeParent = parent;
        }

        public bool SetFullVersionStartStr(string v)
        {
            try
            {
                _versionStart = new System.Version(v);
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool SetFullVersionEndStr(string v)
        {
            try
            {
                _versionEnd = new System.Version(v);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public BoMajorUpgrade MajorUpgradeParent { get { return _majorUpgradeParent; } }
        public System.Version VersionStart { get { return _versionStart; } }
        public System.Version VersionEnd { get { return _versionEnd; } }
        /// <summary>
        /// A minor upgrade reports its end version, the version the product reaches after applying
        /// it.
        /// </summary>
        public override System.Version Version
        {
            get { return _versionEnd; }
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace SoftwareUpgrade.BusinessObject.Upgrade
{
    /// <summary>
    /// COM-creatable entry point; the Guid must stay fixed or registered clients can no longer
    /// create it.
    /// </summary>
    [Guid("66C09FFA-2D79-483d-A0DC-C9A3011B518F")]
    [ClassInterface(ClassInterfaceType.None)]
    public class BoSoftwareUpgradeFactory : ISoftwareUpgradeFactory
    {
        public BoSoftwareUpgradeFactory() { }

        /// <summary>
        /// Singleton pattern, returns a com interface on the software upgrade singleton object
        /// </summary>
        /// <returns>ISoftwareUpgrad com interface on the unique SofwareUpgrade instance</returns>
        public ISoftwareUpgrade GetInstance()
        {
            // Every caller through this method shares one object and its ParamsMgr settings.
            return BoSoftwareUpgrade.Instance;
        }

        /// <summary>
        /// Build a new instance for each call. The object must be used inside applications with the "using" clause, to ensure object destruction
        /// </summary>
        /// <returns>ISoftwareUpgrad com interface on the unique SofwareUpgrade instance</returns>
        public ISoftwareUpgrade GetNewInstance()
        {
            // A fresh object per call, so its parameters do not leak into the shared singleton.
            return BoSoftwareUpgrade.NewInstance;
        }


    }
}

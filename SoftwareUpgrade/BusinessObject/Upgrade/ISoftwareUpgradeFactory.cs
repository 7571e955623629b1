/*
 * Declares the IDispatch COM factory for ISoftwareUpgrade objects: GetInstance returns a shared
 * one, and GetNewInstance returns a fresh one.
 */
using System.Runtime.InteropServices;

namespace SoftwareUpgrade.BusinessObject.Upgrade
{

    [Guid("DD7756AD-1D91-4702-8C64-59F8CDD1DE57")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISoftwareUpgradeFactory
    {
        [DispId(1)]
        ISoftwareUpgrade GetInstance();
        [DispId(2)]
        ISoftwareUpgrade GetNewInstance();

    }
}

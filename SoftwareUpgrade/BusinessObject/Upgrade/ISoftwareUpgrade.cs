/*
 * Declares the IDispatch COM contract for the upgrade object. It exposes the parameter manager,
 * the last exception message, and three entry points that run or check an upgrade and return an
 * UpdateStatusCode. The DispIds fix each member's late-bound identity.
 */
using SoftwareUpgrade.BusinessObject.Versionning;
using System.Runtime.InteropServices;

namespace SoftwareUpgrade.BusinessObject.Upgrade
{
    [Guid("EBAD29E1-5BA8-4085-B25C-F0A89524D0CF")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISoftwareUpgrade
    {
        BoVersionningParamsMgr ParamsMgr { [DispId(1)] get; }
        string LastExceptionMessage { [DispId(2)] get; }
        [DispId(3)]
        UpdateStatusCode ExecUpgradeProcessEx(bool onUserDemand);
        [DispId(4)]
        UpdateStatusCode LaunchAndWaitUpgradeProcess(bool onUserDemand, out int installStatus);
		[DispId(5)]
        UpdateStatusCode GetVersionStatus(out int remainingDaysBeforeExpiration);
    }
}

/*
 * Stand-in for the Windows wininet library, with only InternetGetConnectedState, which
 * clsReportsMgr.ConnectedToInternet calls. It answers from the machine's interfaces: connected,
 * through the LAN, when an interface other than loopback is up.
 * Built as libwininet.so (see README) and found through LD_LIBRARY_PATH.
 */
#include <stddef.h>
#include <ifaddrs.h>
#include <net/if.h>

#define INTERNET_CONNECTION_LAN 0x02
#define INTERNET_CONNECTION_OFFLINE 0x20

int InternetGetConnectedState(int *description, int reserved)
{
    struct ifaddrs *interfaces, *i;
    int connected = 0;

    (void)reserved;
    if (getifaddrs(&interfaces) == 0)
    {
        for (i = interfaces; i != NULL; i = i->ifa_next)
        {
            if ((i->ifa_flags & IFF_UP) && !(i->ifa_flags & IFF_LOOPBACK))
                connected = 1;
        }
        freeifaddrs(interfaces);
    }
    *description = connected ? INTERNET_CONNECTION_LAN : INTERNET_CONNECTION_OFFLINE;
    return connected;
}

/* Stand-in for Windows' wininet.dll, of which only InternetGetConnectedState is imported.
 * Built into libwininet.so, which Mono loads for DllImport("wininet.dll") off Windows. It answers
 * from this machine's network interfaces: connected when an interface other than loopback is up. */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState(int *flags, int reserved)
{
	struct ifaddrs *list, *entry;
	int connected = 0;
	if (getifaddrs(&list) == 0)
	{
		for (entry = list; entry != NULL; entry = entry->ifa_next)
		{
			if ((entry->ifa_flags & IFF_UP) && !(entry->ifa_flags & IFF_LOOPBACK))
			{
				connected = 1;
			}
		}
		freeifaddrs(list);
	}
	*flags = connected ? INTERNET_CONNECTION_LAN : 0;
	return connected;
}

/*
 * Stand-in for Windows' iphlpapi.dll GetAdaptersInfo, which does not exist under Mono on Linux.
 * Built by gcc into libiphlpapi.so beside the assemblies (Mono finds the DllImport "iphlpapi.dll"
 * under that name). It fills a chain of records laid out as SystemControl.IP_ADAPTER_INFO declares
 * them, from this machine's interfaces (getifaddrs): the name as name and description, the MAC from
 * the packet family, type 6 for Ethernet and 24 for loopback, the first IPv4 address and mask as text.
 * It answers ERROR_BUFFER_OVERFLOW with the size needed when the buffer is short.
 */
#include <string.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <net/if_arp.h>
#include <arpa/inet.h>
#include <netpacket/packet.h>

#define ERROR_BUFFER_OVERFLOW 111
#define ERROR_NO_DATA 232
#define MAX_ADAPTERS 64

typedef struct _IP_ADDR_STRING {
    struct _IP_ADDR_STRING *Next;
    char IpAddress[16];
    char IpMask[16];
    int Context;
} IP_ADDR_STRING;

typedef struct _IP_ADAPTER_INFO {
    struct _IP_ADAPTER_INFO *Next;
    int ComboIndex;
    char AdapterName[260];
    char Description[132];
    unsigned int AddressLength;
    unsigned char Address[8];
    int Index;
    unsigned int Type;
    unsigned int DhcpEnabled;
    IP_ADDR_STRING *CurrentIpAddress;
    IP_ADDR_STRING IpAddressList;
    IP_ADDR_STRING GatewayList;
    IP_ADDR_STRING DhcpServer;
    int HaveWins;
    IP_ADDR_STRING PrimaryWinsServer;
    IP_ADDR_STRING SecondaryWinsServer;
    int LeaseObtained;
    int LeaseExpires;
} IP_ADAPTER_INFO;

static int find_or_add(char names[][IF_NAMESIZE], int *count, const char *name)
{
    int i;
    for (i = 0; i < *count; i++)
        if (strcmp(names[i], name) == 0)
            return i;
    if (*count == MAX_ADAPTERS)
        return -1;
    strncpy(names[*count], name, IF_NAMESIZE - 1);
    names[*count][IF_NAMESIZE - 1] = 0;
    return (*count)++;
}

int GetAdaptersInfo(IP_ADAPTER_INFO *pAdapterInfo, long long *pOutBufLen)
{
    struct ifaddrs *list, *ifa;
    char names[MAX_ADAPTERS][IF_NAMESIZE];
    int count = 0, i;
    long long needed;

    if (getifaddrs(&list) != 0)
        return ERROR_NO_DATA;
    for (ifa = list; ifa != NULL; ifa = ifa->ifa_next)
        find_or_add(names, &count, ifa->ifa_name);

    needed = (long long)count * sizeof(IP_ADAPTER_INFO);
    if (count == 0) {
        freeifaddrs(list);
        return ERROR_NO_DATA;
    }
    if (pAdapterInfo == NULL || *pOutBufLen < needed) {
        *pOutBufLen = needed;
        freeifaddrs(list);
        return ERROR_BUFFER_OVERFLOW;
    }

    memset(pAdapterInfo, 0, needed);
    for (i = 0; i < count; i++) {
        IP_ADAPTER_INFO *info = &pAdapterInfo[i];
        info->Next = (i + 1 < count) ? &pAdapterInfo[i + 1] : NULL;
        info->ComboIndex = info->Index = (int)if_nametoindex(names[i]);
        strcpy(info->AdapterName, names[i]);
        strcpy(info->Description, names[i]);
        info->Type = 1;
        /* As on Windows, an adapter with no IPv4 address shows 0.0.0.0. */
        strcpy(info->IpAddressList.IpAddress, "0.0.0.0");
        strcpy(info->IpAddressList.IpMask, "0.0.0.0");
    }

    for (ifa = list; ifa != NULL; ifa = ifa->ifa_next) {
        IP_ADAPTER_INFO *info;
        if (ifa->ifa_addr == NULL)
            continue;
        info = &pAdapterInfo[find_or_add(names, &count, ifa->ifa_name)];
        if (ifa->ifa_addr->sa_family == AF_PACKET) {
            struct sockaddr_ll *ll = (struct sockaddr_ll *)ifa->ifa_addr;
            info->AddressLength = ll->sll_halen > 8 ? 8 : ll->sll_halen;
            memcpy(info->Address, ll->sll_addr, info->AddressLength);
            if (ll->sll_hatype == ARPHRD_ETHER)
                info->Type = 6;
            else if (ll->sll_hatype == ARPHRD_LOOPBACK)
                info->Type = 24;
        } else if (ifa->ifa_addr->sa_family == AF_INET && strcmp(info->IpAddressList.IpAddress, "0.0.0.0") == 0) {
            inet_ntop(AF_INET, &((struct sockaddr_in *)ifa->ifa_addr)->sin_addr, info->IpAddressList.IpAddress, 16);
            if (ifa->ifa_netmask != NULL)
                inet_ntop(AF_INET, &((struct sockaddr_in *)ifa->ifa_netmask)->sin_addr, info->IpAddressList.IpMask, 16);
        }
    }

    freeifaddrs(list);
    return 0;
}

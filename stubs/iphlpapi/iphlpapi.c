/*
 * Stand-in of IPHlpAPI.dll (IP Helper) for Linux, built into IPHlpAPI.dll.so, the name .NET
 * loads for [DllImport("IPHlpAPI.dll")]. It exports only the functions the library calls and
 * reports this machine: its host name, /etc/resolv.conf (domain and name servers), its
 * interfaces and addresses (getifaddrs, if_nameindex), prefixes from the netmasks, default
 * gateways (/proc/net/route), the routing flag (/proc/sys/net/ipv4/ip_forward) and the
 * neighbour table (/proc/net/arp). Records are laid out as the Windows headers lay them out for
 * this machine's pointer size, with Windows' address family numbers in every sockaddr.
 * DHCP release and renew is a plain stand-in: success for a live interface index.
 */
#include <arpa/inet.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <net/if_arp.h>
#include <netpacket/packet.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

#define NO_ERROR 0
#define ERROR_BAD_NET_NAME 67
#define ERROR_INVALID_PARAMETER 87
#define ERROR_BUFFER_OVERFLOW 111
#define ERROR_INSUFFICIENT_BUFFER 122

#define WIN_AF_INET 2
#define WIN_AF_INET6 23
#define IF_TYPE_OTHER 1
#define IF_TYPE_ETHERNET_CSMACD 6
#define IF_TYPE_SOFTWARE_LOOPBACK 24
#define GAA_FLAG_INCLUDE_PREFIX 0x10
#define GAA_FLAG_INCLUDE_GATEWAYS 0x80

typedef int64_t __attribute__((aligned(8))) LONG64;

/* Records, as the Windows headers declare them. */
typedef struct IP_ADDR_STRING {
	struct IP_ADDR_STRING *Next;
	char IpAddress[16];
	char IpMask[16];
	uint32_t Context;
} IP_ADDR_STRING;

typedef struct {
	char HostName[128 + 4];
	char DomainName[128 + 4];
	IP_ADDR_STRING *CurrentDnsServer;
	IP_ADDR_STRING DnsServerList;
	uint32_t NodeType;
	char ScopeId[256 + 4];
	uint32_t EnableRouting, EnableProxy, EnableDns;
} FIXED_INFO;

typedef struct IP_ADAPTER_INFO {
	struct IP_ADAPTER_INFO *Next;
	uint32_t ComboIndex;
	char AdapterName[256 + 4];
	char Description[128 + 4];
	uint32_t AddressLength;
	uint8_t Address[8];
	uint32_t Index, Type, DhcpEnabled;
	IP_ADDR_STRING *CurrentIpAddress;
	IP_ADDR_STRING IpAddressList, GatewayList, DhcpServer;
	int32_t HaveWins;
	IP_ADDR_STRING PrimaryWinsServer, SecondaryWinsServer;
	LONG64 LeaseObtained, LeaseExpires;
} IP_ADAPTER_INFO;

typedef struct {
	uint32_t AutoconfigEnabled, AutoconfigActive;
	IP_ADDR_STRING *CurrentDnsServer;
	IP_ADDR_STRING DnsServerList;
} IP_PER_ADAPTER_INFO;

typedef struct {
	void *lpSockaddr;
	int32_t iSockaddrLength;
} SOCKET_ADDRESS;

/* A DNS server, gateway or WINS entry; a prefix entry adds its length. */
typedef struct ADDRESS_ENTRY {
	union { LONG64 Alignment; struct { uint32_t Length, Reserved; }; };
	struct ADDRESS_ENTRY *Next;
	SOCKET_ADDRESS Address;
	uint32_t PrefixLength;
} ADDRESS_ENTRY;

typedef struct UNICAST_ADDRESS {
	union { LONG64 Alignment; struct { uint32_t Length, Flags; }; };
	struct UNICAST_ADDRESS *Next;
	SOCKET_ADDRESS Address;
	int32_t PrefixOrigin, SuffixOrigin, DadState;
	uint32_t ValidLifetime, PreferredLifetime, LeaseLifetime;
	uint8_t OnLinkPrefixLength;
} UNICAST_ADDRESS;

typedef struct IP_ADAPTER_ADDRESSES {
	union { LONG64 Alignment; struct { uint32_t Length, IfIndex; }; };
	struct IP_ADAPTER_ADDRESSES *Next;
	char *AdapterName;
	UNICAST_ADDRESS *FirstUnicastAddress;
	void *FirstAnycastAddress, *FirstMulticastAddress;
	ADDRESS_ENTRY *FirstDnsServerAddress;
	uint16_t *DnsSuffix, *Description, *FriendlyName;
	uint8_t PhysicalAddress[8];
	uint32_t PhysicalAddressLength, Flags, Mtu, IfType, OperStatus, Ipv6IfIndex;
	uint32_t ZoneIndices[16];
	ADDRESS_ENTRY *FirstPrefix;
	LONG64 TransmitLinkSpeed, ReceiveLinkSpeed;
	ADDRESS_ENTRY *FirstWinsServerAddress, *FirstGatewayAddress;
	uint32_t Ipv4Metric, Ipv6Metric;
	LONG64 Luid;
	SOCKET_ADDRESS Dhcpv4Server;
	uint32_t CompartmentId;
	uint8_t NetworkGuid[16];
	uint32_t ConnectionType, TunnelType;
	SOCKET_ADDRESS Dhcpv6Server;
	uint8_t Dhcpv6ClientDuid[130];
	uint32_t Dhcpv6ClientDuidLength, Dhcpv6Iaid;
	void *FirstDnsSuffix;
} IP_ADAPTER_ADDRESSES;

typedef struct {
	uint32_t Index;
	uint16_t Name[128];
} IP_ADAPTER_INDEX_MAP;

typedef struct {
	int32_t NumAdapters;
	IP_ADAPTER_INDEX_MAP Adapter[1];
} IP_INTERFACE_INFO;

/*
 * Records are laid out in the caller's block from its start. What does not fit there is laid
 * out in spill blocks, only to count the bytes needed; finish frees them.
 */
typedef struct {
	char *base;
	size_t used, cap;
	void **spill;
} arena;

static void *take(arena *a, size_t n)
{
	size_t off = (a->used + 7) & ~(size_t)7;
	void **block;

	a->used = off + n;
	if (a->base && a->used <= a->cap)
		return memset(a->base + off, 0, n);
	block = calloc(1, sizeof(void *) + n);
	*block = a->spill;
	a->spill = block;
	return block + 1;
}

/* What /etc/resolv.conf says. */
typedef struct {
	char domain[128];
	int count;
	char servers[8][INET6_ADDRSTRLEN];
} resolver;

static void read_resolver(resolver *r)
{
	char line[512], word[INET6_ADDRSTRLEN], value[128];
	FILE *f = fopen("/etc/resolv.conf", "r");

	memset(r, 0, sizeof *r);
	while (f && fgets(line, sizeof line, f)) {
		if (sscanf(line, "nameserver %45s", word) == 1 && r->count < 8)
			strcpy(r->servers[r->count++], word);
		else if (sscanf(line, "domain %127s", value) == 1 || (sscanf(line, "search %127s", value) == 1 && !r->domain[0]))
			strcpy(r->domain, value);
	}
	if (f)
		fclose(f);
}

static int is_ipv4(const char *text)
{
	struct in_addr a;
	return inet_pton(AF_INET, text, &a) == 1;
}

/* Fills an IP_ADDR_STRING list: the first entry is embedded, the others are taken. */
static void add_addr_string(arena *a, IP_ADDR_STRING *head, const char *address, const char *mask)
{
	IP_ADDR_STRING *entry = head;

	if (head->IpAddress[0]) {
		while (entry->Next)
			entry = entry->Next;
		entry = entry->Next = take(a, sizeof *entry);
	}
	snprintf(entry->IpAddress, sizeof entry->IpAddress, "%s", address);
	snprintf(entry->IpMask, sizeof entry->IpMask, "%s", mask);
}

static void add_ipv4_servers(arena *a, IP_ADDR_STRING *list, IP_ADDR_STRING **current, const resolver *r)
{
	for (int i = 0; i < r->count; i++)
		if (is_ipv4(r->servers[i]))
			add_addr_string(a, list, r->servers[i], "");
	*current = list->IpAddress[0] ? list : NULL;
}

/* Copies a Linux sockaddr into a taken one with Windows' family number. */
static void put_sockaddr(arena *a, SOCKET_ADDRESS *to, const struct sockaddr *from)
{
	int v6 = from->sa_family == AF_INET6;
	int len = v6 ? sizeof(struct sockaddr_in6) : sizeof(struct sockaddr_in);
	struct sockaddr *copy = take(a, len);

	memcpy(copy, from, len);
	copy->sa_family = v6 ? WIN_AF_INET6 : WIN_AF_INET;
	to->lpSockaddr = copy;
	to->iSockaddrLength = len;
}

static ADDRESS_ENTRY *add_entry(arena *a, ADDRESS_ENTRY **list, const struct sockaddr *address)
{
	ADDRESS_ENTRY *entry = take(a, sizeof *entry);

	while (*list)
		list = &(*list)->Next;
	*list = entry;
	entry->Length = sizeof *entry;
	put_sockaddr(a, &entry->Address, address);
	return entry;
}

/* The address bytes of a sockaddr of the given Linux family, and their count. */
static uint8_t *address_bytes(int family, void *sockaddr, int *count)
{
	*count = family == AF_INET6 ? 16 : 4;
	return family == AF_INET6 ? ((struct sockaddr_in6 *)sockaddr)->sin6_addr.s6_addr : (uint8_t *)&((struct sockaddr_in *)sockaddr)->sin_addr;
}

static int prefix_length(const struct sockaddr *mask)
{
	int n, length = 0;
	const uint8_t *bytes = address_bytes(mask->sa_family, (void *)mask, &n);

	for (int i = 0; i < n; i++)
		length += __builtin_popcount(bytes[i]);
	return length;
}

/* The default gateways of an interface, from /proc/net/route, as sockaddrs. */
static int read_gateways(const char *name, struct sockaddr_in *gateways, int max)
{
	char line[512], iface[IF_NAMESIZE + 1];
	unsigned destination, gateway;
	int count = 0;
	FILE *f = fopen("/proc/net/route", "r");

	while (f && fgets(line, sizeof line, f) && count < max)
		if (sscanf(line, "%16s %x %x", iface, &destination, &gateway) == 3 && destination == 0 && gateway != 0 && strcmp(iface, name) == 0) {
			memset(&gateways[count], 0, sizeof gateways[count]);
			gateways[count].sin_family = AF_INET;
			gateways[count++].sin_addr.s_addr = gateway;
		}
	if (f)
		fclose(f);
	return count;
}

/* An interface with its hardware address, taken from its AF_PACKET entry. */
typedef struct {
	unsigned index;
	const char *name;
	unsigned flags;
	int type;
	uint8_t mac[8];
	unsigned maclen;
} iface;

static void describe(iface *i, struct ifaddrs *all)
{
	i->type = IF_TYPE_OTHER;
	for (struct ifaddrs *e = all; e; e = e->ifa_next) {
		if (strcmp(e->ifa_name, i->name) != 0)
			continue;
		i->flags = e->ifa_flags;
		if (e->ifa_addr && e->ifa_addr->sa_family == AF_PACKET) {
			struct sockaddr_ll *ll = (struct sockaddr_ll *)e->ifa_addr;
			i->maclen = ll->sll_halen > 8 ? 8 : ll->sll_halen;
			memcpy(i->mac, ll->sll_addr, i->maclen);
			if (ll->sll_hatype == ARPHRD_ETHER)
				i->type = IF_TYPE_ETHERNET_CSMACD;
		}
	}
	if (i->flags & IFF_LOOPBACK)
		i->type = IF_TYPE_SOFTWARE_LOOPBACK;
}

/* Runs fn for each interface of this machine, in index order. */
static void each_iface(void (*fn)(arena *, iface *, struct ifaddrs *, void *), arena *a, void *context)
{
	struct ifaddrs *all = NULL;
	struct if_nameindex *names = if_nameindex();

	getifaddrs(&all);
	for (struct if_nameindex *n = names; n && n->if_index; n++) {
		iface i = { n->if_index, n->if_name };
		describe(&i, all);
		fn(a, &i, all, context);
	}
	if (all)
		freeifaddrs(all);
	if (names)
		if_freenameindex(names);
}

static int finish(arena *a, uint32_t *size, int overflow)
{
	while (a->spill) {
		void **next = *a->spill;
		free(a->spill);
		a->spill = next;
	}
	if (a->used > *size) {
		*size = a->used;
		return overflow;
	}
	return NO_ERROR;
}

static int live_index(uint32_t index)
{
	char name[IF_NAMESIZE];
	return if_indextoname(index, name) != NULL;
}

EXPORT int GetNetworkParams(FIXED_INFO *info, uint32_t *size)
{
	arena a = { (char *)info, 0, *size };
	FIXED_INFO *fixed = take(&a, sizeof *fixed);
	resolver r;
	char host[256] = "";
	FILE *f;

	read_resolver(&r);
	gethostname(host, sizeof host - 1);
	host[strcspn(host, ".")] = 0;
	snprintf(fixed->HostName, sizeof fixed->HostName, "%s", host);
	snprintf(fixed->DomainName, sizeof fixed->DomainName, "%s", r.domain);
	add_ipv4_servers(&a, &fixed->DnsServerList, &fixed->CurrentDnsServer, &r);
	fixed->NodeType = 1;
	fixed->EnableDns = r.count > 0;
	if ((f = fopen("/proc/sys/net/ipv4/ip_forward", "r"))) {
		fixed->EnableRouting = fgetc(f) == '1';
		fclose(f);
	}
	return finish(&a, size, ERROR_BUFFER_OVERFLOW);
}

EXPORT int GetPerAdapterInfo(uint32_t index, IP_PER_ADAPTER_INFO *info, uint32_t *size)
{
	arena a = { (char *)info, 0, *size };
	IP_PER_ADAPTER_INFO *per;
	resolver r;

	if (!live_index(index))
		return ERROR_INVALID_PARAMETER;
	per = take(&a, sizeof *per);
	read_resolver(&r);
	add_ipv4_servers(&a, &per->DnsServerList, &per->CurrentDnsServer, &r);
	return finish(&a, size, ERROR_BUFFER_OVERFLOW);
}

static void adapter_info(arena *a, iface *i, struct ifaddrs *all, void *context)
{
	IP_ADAPTER_INFO *info = take(a, sizeof *info), **last = context;
	struct sockaddr_in gateways[8];
	char address[INET_ADDRSTRLEN], mask[INET_ADDRSTRLEN];
	int count = read_gateways(i->name, gateways, 8);

	while (*last)
		last = &(*last)->Next;
	*last = info;
	info->ComboIndex = info->Index = i->index;
	snprintf(info->AdapterName, sizeof info->AdapterName, "%s", i->name);
	snprintf(info->Description, sizeof info->Description, "%s", i->name);
	info->AddressLength = i->maclen;
	memcpy(info->Address, i->mac, i->maclen);
	info->Type = i->type;
	for (struct ifaddrs *e = all; e; e = e->ifa_next)
		if (strcmp(e->ifa_name, i->name) == 0 && e->ifa_addr && e->ifa_addr->sa_family == AF_INET && e->ifa_netmask) {
			inet_ntop(AF_INET, &((struct sockaddr_in *)e->ifa_addr)->sin_addr, address, sizeof address);
			inet_ntop(AF_INET, &((struct sockaddr_in *)e->ifa_netmask)->sin_addr, mask, sizeof mask);
			add_addr_string(a, &info->IpAddressList, address, mask);
		}
	info->CurrentIpAddress = info->IpAddressList.IpAddress[0] ? &info->IpAddressList : NULL;
	for (int n = 0; n < count; n++) {
		inet_ntop(AF_INET, &gateways[n].sin_addr, address, sizeof address);
		add_addr_string(a, &info->GatewayList, address, "255.255.255.255");
	}
}

EXPORT int GetAdaptersInfo(IP_ADAPTER_INFO *info, uint32_t *size)
{
	arena a = { (char *)info, 0, *size };
	IP_ADAPTER_INFO *first = NULL;

	each_iface(adapter_info, &a, &first);
	return finish(&a, size, ERROR_BUFFER_OVERFLOW);
}

static uint16_t *wide(arena *a, const char *text)
{
	size_t n = strlen(text);
	uint16_t *w = take(a, (n + 1) * 2);

	for (size_t k = 0; k < n; k++)
		w[k] = (unsigned char)text[k];
	return w;
}

typedef struct {
	uint32_t family, flags;
	IP_ADAPTER_ADDRESSES *first;
	resolver r;
} addresses_query;

static void adapter_addresses(arena *a, iface *i, struct ifaddrs *all, void *context)
{
	addresses_query *q = context;
	IP_ADAPTER_ADDRESSES *ad = take(a, sizeof *ad), **last = &q->first;
	UNICAST_ADDRESS **unicast = &ad->FirstUnicastAddress;
	struct sockaddr_in6 server;
	struct sockaddr_in gateways[8];
	int count = read_gateways(i->name, gateways, 8);

	while (*last)
		last = &(*last)->Next;
	*last = ad;
	ad->Length = sizeof *ad;
	ad->IfIndex = ad->Ipv6IfIndex = ad->ZoneIndices[1] = ad->ZoneIndices[2] = i->index;
	ad->AdapterName = strcpy(take(a, strlen(i->name) + 1), i->name);
	ad->Description = wide(a, i->name);
	ad->FriendlyName = wide(a, i->name);
	ad->DnsSuffix = wide(a, q->r.domain);
	ad->PhysicalAddressLength = i->maclen;
	memcpy(ad->PhysicalAddress, i->mac, i->maclen);
	ad->IfType = i->type;
	ad->OperStatus = (i->flags & IFF_UP) ? 1 : 2;

	for (struct ifaddrs *e = all; e; e = e->ifa_next) {
		int family = e->ifa_addr ? e->ifa_addr->sa_family : 0;
		if (strcmp(e->ifa_name, i->name) != 0 || (family != AF_INET && family != AF_INET6) || !e->ifa_netmask)
			continue;
		if (q->family != 0 && q->family != (family == AF_INET6 ? WIN_AF_INET6 : WIN_AF_INET))
			continue;

		UNICAST_ADDRESS *u = *unicast = take(a, sizeof *u);
		unicast = &u->Next;
		u->Length = sizeof *u;
		put_sockaddr(a, &u->Address, e->ifa_addr);
		u->PrefixOrigin = u->SuffixOrigin = 1;
		u->DadState = 4;
		u->ValidLifetime = u->PreferredLifetime = u->LeaseLifetime = 0xffffffff;
		u->OnLinkPrefixLength = prefix_length(e->ifa_netmask);

		if (q->flags & GAA_FLAG_INCLUDE_PREFIX) {
			/* The on-link subnet prefix: the address with its host bits cleared. */
			ADDRESS_ENTRY *p = add_entry(a, &ad->FirstPrefix, e->ifa_addr);
			int n;
			uint8_t *bytes = address_bytes(family, p->Address.lpSockaddr, &n);
			const uint8_t *mask = address_bytes(family, e->ifa_netmask, &n);
			for (int k = 0; k < n; k++)
				bytes[k] &= mask[k];
			p->PrefixLength = u->OnLinkPrefixLength;
		}
	}

	for (int n = 0; n < q->r.count; n++) {
		memset(&server, 0, sizeof server);
		if (inet_pton(AF_INET6, q->r.servers[n], &server.sin6_addr) == 1)
			server.sin6_family = AF_INET6;
		else if (inet_pton(AF_INET, q->r.servers[n], &((struct sockaddr_in *)&server)->sin_addr) == 1)
			server.sin6_family = AF_INET;
		else
			continue;
		add_entry(a, &ad->FirstDnsServerAddress, (struct sockaddr *)&server);
	}
	for (int n = 0; (q->flags & GAA_FLAG_INCLUDE_GATEWAYS) && n < count; n++)
		add_entry(a, &ad->FirstGatewayAddress, (struct sockaddr *)&gateways[n]);
}

EXPORT uint32_t GetAdaptersAddresses(uint32_t family, uint32_t flags, void *reserved, IP_ADAPTER_ADDRESSES *addresses, uint32_t *size)
{
	arena a = { (char *)addresses, 0, *size };
	addresses_query q = { family, flags, NULL };

	read_resolver(&q.r);
	each_iface(adapter_addresses, &a, &q);
	return finish(&a, size, ERROR_BUFFER_OVERFLOW);
}

EXPORT uint32_t ConvertLengthToIpv4Mask(uint32_t length, uint32_t *mask)
{
	if (length > 32) {
		*mask = INADDR_NONE;
		return ERROR_INVALID_PARAMETER;
	}
	*mask = htonl(length ? 0xffffffffu << (32 - length) : 0);
	return NO_ERROR;
}

/* The maps follow the count back to back, each 4 + 256 bytes, so they are not taken. */
static void index_map(arena *a, iface *i, struct ifaddrs *all, void *context)
{
	IP_ADAPTER_INDEX_MAP map = { i->index };

	for (size_t k = 0; k < 127 && i->name[k]; k++)
		map.Name[k] = (unsigned char)i->name[k];
	if (a->base && a->used + sizeof map <= a->cap)
		memcpy(a->base + a->used, &map, sizeof map);
	a->used += sizeof map;
	(*(int32_t *)context)++;
}

EXPORT int GetInterfaceInfo(IP_INTERFACE_INFO *info, uint32_t *size)
{
	arena a = { (char *)info, offsetof(IP_INTERFACE_INFO, Adapter), *size };
	int32_t count = 0;

	each_iface(index_map, &a, &count);
	if (a.used <= *size)
		info->NumAdapters = count;
	return finish(&a, size, ERROR_INSUFFICIENT_BUFFER);
}

EXPORT int IpReleaseAddress(IP_ADAPTER_INDEX_MAP *adapter)
{
	return adapter && live_index(adapter->Index) ? NO_ERROR : ERROR_INVALID_PARAMETER;
}

EXPORT int IpRenewAddress(IP_ADAPTER_INDEX_MAP *adapter)
{
	return IpReleaseAddress(adapter);
}

/* The IPv4 address looked for and the hardware address found for it. */
typedef struct {
	uint32_t address;
	uint8_t mac[8];
	unsigned maclen;
} arp_entry;

static void own_mac(arena *a, iface *i, struct ifaddrs *all, void *context)
{
	arp_entry *found = context;

	for (struct ifaddrs *e = all; e; e = e->ifa_next)
		if (strcmp(e->ifa_name, i->name) == 0 && e->ifa_addr && e->ifa_addr->sa_family == AF_INET
			&& ((struct sockaddr_in *)e->ifa_addr)->sin_addr.s_addr == found->address) {
			memcpy(found->mac, i->mac, i->maclen);
			found->maclen = i->maclen;
		}
}

/*
 * Answers the hardware address of a host on the local network: one of this machine's own
 * addresses gives its interface's address, any other one its complete entry in the neighbour
 * table. No request is sent.
 */
EXPORT int SendARP(uint32_t destination, uint32_t source, void *mac, uint32_t *length)
{
	arp_entry found = { destination };
	char line[512], ip[64], hw[64];
	unsigned type, flags, b[6];
	struct in_addr wanted = { destination };
	FILE *f;

	each_iface(own_mac, NULL, &found);
	if (found.maclen == 0 && (f = fopen("/proc/net/arp", "r"))) {
		while (fgets(line, sizeof line, f))
			if (sscanf(line, "%63s %x %x %63s", ip, &type, &flags, hw) == 4 && (flags & ATF_COM) && strcmp(ip, inet_ntoa(wanted)) == 0
				&& sscanf(hw, "%x:%x:%x:%x:%x:%x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) == 6) {
				for (int k = 0; k < 6; k++)
					found.mac[k] = b[k];
				found.maclen = 6;
			}
		fclose(f);
	}
	if (found.maclen == 0)
		return ERROR_BAD_NET_NAME;
	if (*length < found.maclen)
		return ERROR_BUFFER_OVERFLOW;
	memcpy(mac, found.mac, found.maclen);
	*length = found.maclen;
	return NO_ERROR;
}

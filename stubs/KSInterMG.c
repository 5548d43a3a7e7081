/*
 * 代用品: 代替金仕达网关客户端库 KSInterMG.dll 以及其后的交易网关和行情网关.
 * 进程内的简单实现, 不走网络: 登录、收发报文、连接状态与推送回调都在本库中完成.
 * 另导出 KSI_PushData_M, 供扮演网关的一方(测试与示例)向连接推送数据.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <netpacket/packet.h>

#define MAX_CONN 128
#define OPEN_BUF 256 /* KSI_Open_M 应答缓冲区大小 */
#define SEND_BUF 512 /* KSI_SendToServer_M 应答缓冲区大小 */
#define MAX_FIELDS 256
#define HEAD_FIELDS 8 /* R|mac|qqbh|func|yybdm|entrust|custno|password| */

enum { CS_UNINITIALIZED, CS_STOPPED, CS_DISCONNECTED, CS_CONNECTED, CS_EXCHANGEKEY, CS_LOGINED };

enum {
    KSI_OK = 0,
    KSI_ERR_NOT_STARTED = -1,
    KSI_ERR_BAD_CONN = -2,
    KSI_ERR_BAD_SERVER = -3,
    KSI_ERR_NOT_OPEN = -4,
    KSI_ERR_NOT_LOGIN = -5,
    KSI_ERR_BAD_PARAM = -6,
    KSI_ERR_NO_DATA = -7,
    KSI_ERR_NO_NETIF = -8,
};

typedef void (*status_cb)(int conn, int old_status, int new_status);
typedef void (*push_cb)(int conn, const char *buf, int len);

#pragma pack(push, 1)
typedef struct {
    char IP[20];
    int Port;
} server_info;

typedef struct {
    int nServerIndex;
    server_info Server1, Server2, Server3;
    int ProxyType;
    server_info Proxy;
    char ProxyUser[100];
    char ProxyPass[100];
} server_entry;

typedef struct {
    int nSize;
    char szAppName[30];
    char szAppVersion[30];
    int nDebugLevel, dwTimeOut, nPingInterval, nPingTimeOut, nPingFailure;
    int bEnablePushData, nPushDataQueueSize, nDataQueueSize, bSingleLineMode;
    status_cb pOnStatusChange;
    push_cb pOnReadPushData;
    void *pWriteLog;
    void *pWriteBinLog;
    int bIsGate;
    int nConnectionCount;
} ini_para;
#pragma pack(pop)

typedef struct {
    int status;
    char *login;     /* 登录命令 */
    char *answer;    /* 上一个应答的记录, 供功能号 0 逐条取回 */
    char *records[MAX_FIELDS];
    int count, next;
} connection;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static connection conns[MAX_CONN];
static int started = 0;
static status_cb on_status = NULL;
static push_cb on_push = NULL;

/* 按 '|' 切开 s (就地修改), 返回字段数 */
static int split(char *s, char **fields)
{
    int n = 0;
    fields[n++] = s;
    for (; *s && n < MAX_FIELDS; s++) {
        if (*s == '|') {
            *s = '\0';
            fields[n++] = s + 1;
        }
    }
    return n;
}

/* 改变连接状态, 在锁外通知状态回调 */
static void change_status(int id, int status)
{
    pthread_mutex_lock(&lock);
    int old = conns[id].status;
    conns[id].status = status;
    status_cb cb = on_status;
    pthread_mutex_unlock(&lock);
    if (cb && old != status)
        cb(id, old, status);
}

static int valid_server(const server_entry *e)
{
    return e && e->Server1.IP[0] && e->Server1.Port > 0;
}

static int check_conn(int id)
{
    if (!started)
        return KSI_ERR_NOT_STARTED;
    if (id < 0 || id >= MAX_CONN)
        return KSI_ERR_BAD_CONN;
    return KSI_OK;
}

int KSI_InitSystem_M(const ini_para *p)
{
    if (!p || p->nSize != (int)sizeof(ini_para))
        return KSI_ERR_BAD_PARAM;
    pthread_mutex_lock(&lock);
    on_status = p->pOnStatusChange;
    on_push = p->pOnReadPushData;
    pthread_mutex_unlock(&lock);
    return KSI_OK;
}

int KSI_Start_M(void)
{
    started = 1;
    return KSI_OK;
}

int KSI_Close_M(int id)
{
    int rc = check_conn(id);
    if (rc != KSI_OK)
        return rc;
    if (conns[id].status < CS_CONNECTED)
        return KSI_ERR_NOT_OPEN;
    change_status(id, CS_DISCONNECTED);
    return KSI_OK;
}

int KSI_Stop_M(void)
{
    for (int id = 0; id < MAX_CONN; id++)
        if (conns[id].status > CS_STOPPED)
            change_status(id, CS_STOPPED);
    started = 0;
    return KSI_OK;
}

int KSI_TestServer_M(int id, const server_entry *e, unsigned int timeout)
{
    int rc = check_conn(id);
    if (rc != KSI_OK)
        return rc;
    return valid_server(e) ? KSI_OK : KSI_ERR_BAD_SERVER;
}

int KSI_Open_M(int id, const server_entry *e, int encrypt, const char *ca_key, int ca_size,
               const char *cmd, char *ret_row, void *event, unsigned int timeout)
{
    int rc = check_conn(id);
    if (rc != KSI_OK)
        return rc;
    if (!valid_server(e))
        return KSI_ERR_BAD_SERVER;
    if (!cmd || !ret_row)
        return KSI_ERR_BAD_PARAM;

    char *copy = strdup(cmd), *f[MAX_FIELDS];
    int n = split(copy, f);
    pthread_mutex_lock(&lock);
    free(conns[id].login);
    conns[id].login = strdup(cmd);
    pthread_mutex_unlock(&lock);

    /* 字段 6、7: 客户号与密码 */
    int ok = n > HEAD_FIELDS && f[6][0] && f[7][0];
    if (ok)
        snprintf(ret_row, OPEN_BUF, "A|%s|%s|Y|login accepted|", f[1], f[2]);
    else
        snprintf(ret_row, OPEN_BUF, "A|%s|%s|N|customer number or password is empty|",
                 n > 1 ? f[1] : "", n > 2 ? f[2] : "");
    free(copy);

    change_status(id, CS_CONNECTED);
    if (ok)
        change_status(id, CS_LOGINED);
    return KSI_OK;
}

int KSI_ChangeLoginCmd_M(int id, const char *cmd)
{
    int rc = check_conn(id);
    if (rc != KSI_OK)
        return rc;
    if (!cmd)
        return KSI_ERR_BAD_PARAM;
    pthread_mutex_lock(&lock);
    rc = conns[id].status < CS_CONNECTED ? KSI_ERR_NOT_OPEN : KSI_OK;
    if (rc == KSI_OK) {
        free(conns[id].login);
        conns[id].login = strdup(cmd);
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

/*
 * 请求包头之后的字段就是应答的记录:
 *   A|<字段1>|<字段2>|Y|<记录数>|<记录...>|
 * 功能号 0 取上一个应答的下一条记录: A|<字段1>|<字段2>|<记录>|, 取完后标志为 N.
 */
int KSI_SendToServer_M(int id, int func, const char *req, char *ret_row, void *event, unsigned int timeout)
{
    int rc = check_conn(id);
    if (rc != KSI_OK)
        return rc;
    if (!req || !ret_row)
        return KSI_ERR_BAD_PARAM;

    pthread_mutex_lock(&lock);
    connection *c = &conns[id];
    if (c->status != CS_LOGINED) {
        pthread_mutex_unlock(&lock);
        return KSI_ERR_NOT_LOGIN;
    }
    char *copy = strdup(req), *f[MAX_FIELDS];
    int n = split(copy, f);
    const char *f1 = n > 1 ? f[1] : "", *f2 = n > 2 ? f[2] : "";
    if (func == 0) {
        if (c->next < c->count)
            snprintf(ret_row, SEND_BUF, "A|%s|%s|%s|", f1, f2, c->records[c->next++]);
        else
            snprintf(ret_row, SEND_BUF, "A|%s|%s|N|", f1, f2);
        free(copy);
    } else {
        /* 最后一个 '|' 之后的空串不是记录 */
        int count = n - HEAD_FIELDS - (f[n - 1][0] == '\0');
        if (count < 0)
            count = 0;
        free(c->answer);
        c->answer = copy;
        c->count = count;
        c->next = 0;
        int len = snprintf(ret_row, SEND_BUF, "A|%s|%s|Y|%d|", f1, f2, count);
        for (int i = 0; i < count && len < SEND_BUF; i++) {
            c->records[i] = f[HEAD_FIELDS + i];
            len += snprintf(ret_row + len, SEND_BUF - len, "%s|", c->records[i]);
        }
    }
    pthread_mutex_unlock(&lock);
    return KSI_OK;
}

int KSI_ReceivePushData_M(int id, char *ret_row, int len, void *event, unsigned int timeout)
{
    if (ret_row && len > 0)
        ret_row[0] = '\0';
    int rc = check_conn(id);
    return rc != KSI_OK ? rc : KSI_ERR_NO_DATA;
}

int KSI_GetErrorMessage_M(int code, char *buf, int size)
{
    const char *msg;
    switch (code) {
    case KSI_OK: msg = "success"; break;
    case KSI_ERR_NOT_STARTED: msg = "gateway library is not started"; break;
    case KSI_ERR_BAD_CONN: msg = "invalid connection number"; break;
    case KSI_ERR_BAD_SERVER: msg = "invalid server address or port"; break;
    case KSI_ERR_NOT_OPEN: msg = "connection is not open"; break;
    case KSI_ERR_NOT_LOGIN: msg = "connection is not logged in"; break;
    case KSI_ERR_BAD_PARAM: msg = "invalid parameter"; break;
    case KSI_ERR_NO_DATA: msg = "no push data queued"; break;
    case KSI_ERR_NO_NETIF: msg = "no network interface besides loopback"; break;
    default: msg = "unknown error"; break;
    }
    if (!buf || size <= 0)
        return KSI_ERR_BAD_PARAM;
    snprintf(buf, size, "%s (%d)", msg, code);
    return KSI_OK;
}

/* 第一块不是环回的网卡: 取其 IP 或 MAC */
static int first_interface(char *ip, char *mac)
{
    struct ifaddrs *list, *a, *b;
    int rc = KSI_ERR_NO_NETIF;
    if (getifaddrs(&list) != 0)
        return rc;
    for (a = list; a && rc != KSI_OK; a = a->ifa_next) {
        if (!a->ifa_addr || a->ifa_addr->sa_family != AF_INET || (a->ifa_flags & IFF_LOOPBACK))
            continue;
        rc = KSI_OK;
        if (ip)
            inet_ntop(AF_INET, &((struct sockaddr_in *)a->ifa_addr)->sin_addr, ip, INET_ADDRSTRLEN);
        for (b = list; mac && b; b = b->ifa_next) {
            if (b->ifa_addr && b->ifa_addr->sa_family == AF_PACKET && strcmp(a->ifa_name, b->ifa_name) == 0) {
                unsigned char *m = ((struct sockaddr_ll *)b->ifa_addr)->sll_addr;
                sprintf(mac, "%02X-%02X-%02X-%02X-%02X-%02X", m[0], m[1], m[2], m[3], m[4], m[5]);
            }
        }
    }
    freeifaddrs(list);
    return rc;
}

int KSI_GetMacAddress_M(char *mac)
{
    mac[0] = '\0';
    return first_interface(NULL, mac);
}

int KSI_GetIPAddress_M(char *ip)
{
    ip[0] = '\0';
    return first_interface(ip, NULL);
}

int KSI_GetConnectionStatus_M(int id)
{
    return (id < 0 || id >= MAX_CONN) ? CS_UNINITIALIZED : conns[id].status;
}

/* 网关一方: 把若干行 ('\0' 分隔) 推送给连接, 经 KSI_InitSystem_M 给出的推送回调交出 */
int KSI_PushData_M(int id, const char *buf, int len)
{
    int rc = check_conn(id);
    if (rc != KSI_OK)
        return rc;
    if (!buf || len <= 0)
        return KSI_ERR_BAD_PARAM;
    if (!on_push)
        return KSI_ERR_NOT_STARTED;
    if (conns[id].status < CS_CONNECTED)
        return KSI_ERR_NOT_OPEN;
    on_push(id, buf, len);
    return KSI_OK;
}

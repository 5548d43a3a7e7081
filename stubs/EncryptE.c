/*
 * 代用品: 代替银行的本机加密库 EncryptE.dll. 这不是真正的密码算法:
 * 每个字节与密钥的字节异或后写成十六进制, unencryptchar 用同一密钥还原.
 * 输出以 '\0' 结尾, 写入调用方给出的 2001 字节缓冲区.
 */
#include <stdio.h>
#include <string.h>

#define OUT_SIZE 2001

enum { ENC_OK = 0, ENC_ERR_KEY = 1, ENC_ERR_INPUT = 2 };

static int check(const char *buf, int *buflen, const char *key, unsigned char *out)
{
    out[0] = '\0';
    if (!key || !key[0])
        return ENC_ERR_KEY;
    if (!buf || *buflen < 0)
        return ENC_ERR_INPUT;
    if (*buflen > (int)strlen(buf))
        *buflen = (int)strlen(buf);
    return ENC_OK;
}

int encryptchar(const char *buf, int buflen, const char *key, unsigned char *out)
{
    int rc = check(buf, &buflen, key, out);
    if (rc != ENC_OK)
        return rc;
    if (buflen * 2 >= OUT_SIZE)
        return ENC_ERR_INPUT;
    size_t keylen = strlen(key);
    for (int i = 0; i < buflen; i++)
        sprintf((char *)out + i * 2, "%02X", (unsigned char)buf[i] ^ (unsigned char)key[i % keylen]);
    return ENC_OK;
}

int unencryptchar(const char *buf, int buflen, const char *key, unsigned char *out)
{
    int rc = check(buf, &buflen, key, out);
    if (rc != ENC_OK)
        return rc;
    if (buflen % 2 != 0 || buflen / 2 >= OUT_SIZE)
        return ENC_ERR_INPUT;
    size_t keylen = strlen(key);
    for (int i = 0; i < buflen / 2; i++) {
        unsigned int byte;
        if (sscanf(buf + i * 2, "%2X", &byte) != 1) {
            out[0] = '\0';
            return ENC_ERR_INPUT;
        }
        out[i] = (unsigned char)byte ^ (unsigned char)key[i % keylen];
    }
    out[buflen / 2] = '\0';
    return ENC_OK;
}

/*
 * Stand-in for the vendor helper library NTMS_UtilLib.dll, for running under Mono on Linux
 * (DRAVEZA-NTMS.exe.config maps NTMS_UtilLib.dll here): the packet CRC and the keyed MD5 hash.
 */
#include <openssl/evp.h>
#include <openssl/hmac.h>
#include <stdio.h>

/* CRC-16 (polynomial 0x8005, reflected, initial value 0) of in[0..len): high byte, then low byte. */
void MakeCRC16Check(const unsigned char *in, int len, unsigned char *out)
{
    unsigned int crc = 0;
    int i, bit;
    for (i = 0; i < len; i++)
    {
        crc ^= in[i];
        for (bit = 0; bit < 8; bit++)
            crc = (crc & 1) ? (crc >> 1) ^ 0xA001 : crc >> 1;
    }
    out[0] = (unsigned char)(crc >> 8);
    out[1] = (unsigned char)(crc & 0xFF);
}

/* HMAC-MD5 of data under key, written to digest as 32 lower-case hex characters (no terminator). */
void TMS_MD5_HASH(const unsigned char *key, int keyLen, const unsigned char *data, int dataLen, char *digest)
{
    unsigned char md[EVP_MAX_MD_SIZE];
    unsigned int mdLen = 0, i;
    char hex[3];
    HMAC(EVP_md5(), key, keyLen, data, (size_t)dataLen, md, &mdLen);
    for (i = 0; i < mdLen && i < 16; i++)
    {
        snprintf(hex, sizeof hex, "%02x", md[i]);
        digest[2 * i] = hex[0];
        digest[2 * i + 1] = hex[1];
    }
}

/*
 * Stand-in for galvotix.dll, the maker's native library behind src/Components/DllCommand.cs,
 * which cannot be had. It is built on Linux over OpenSSL's libcrypto, as galvotix.dll in the test
 * output folder, and has only the exports that the program's jobs call:
 *   GALVOTIX_TotpCode, GALVOTIX_HotpCode: RFC 6238 / RFC 4226 codes from a Base32 secret, with
 *     algorithm 0 SHA-1, 1 SHA-256, 2 SHA-512.
 *   GALVOTIX_SetCryptoKey, GALVOTIX_ReleaseCryptoKey: the passphrase of the next two.
 *   GALVOTIX_EncryptB64, GALVOTIX_DecryptB64: AES-256-GCM under a key made from the passphrase
 *     (PBKDF2-HMAC-SHA256 over a random salt); salt, IV and tag go with the data, written as
 *     Base64 in lines of b64line characters. Decrypting skips white space, and fails on a wrong
 *     passphrase or damaged data, as the tag does not match.
 * Every export returns 0 on success. A result string arrives as char ** (a ref string): it is
 * put in a new malloc'd buffer in place of the caller's, which the .NET marshaller reads and
 * frees. The callers count lengths in UTF-16 characters while the text comes as UTF-8, so the
 * texts are taken whole up to their NUL instead.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <openssl/crypto.h>
#include <openssl/evp.h>
#include <openssl/hmac.h>
#include <openssl/rand.h>

#define SALT_LEN 16
#define IV_LEN 12
#define TAG_LEN 16
#define HEAD_LEN (SALT_LEN + IV_LEN + TAG_LEN)
#define KEY_LEN 32
#define KDF_ITERATIONS 100000

static char *crypto_key = NULL;

static int put_string(char **out, const char *text, size_t len)
{
    char *copy = malloc(len + 1);
    if (copy == NULL)
        return -1;
    memcpy(copy, text, len);
    copy[len] = '\0';
    free(*out);
    *out = copy;
    return 0;
}

/* Upper or lower case; spaces, dashes and '=' padding are skipped. Returns the byte count or -1. */
static int base32_decode(const char *text, unsigned char *out, size_t max)
{
    unsigned int buffer = 0;
    int bits = 0;
    size_t len = 0;
    for (; *text; text++) {
        int c = toupper((unsigned char)*text), value;
        if (c == ' ' || c == '-' || c == '=')
            continue;
        if (c >= 'A' && c <= 'Z')
            value = c - 'A';
        else if (c >= '2' && c <= '7')
            value = c - '2' + 26;
        else
            return -1;
        buffer = (buffer << 5) | (unsigned int)value;
        bits += 5;
        if (bits >= 8) {
            bits -= 8;
            if (len == max)
                return -1;
            out[len++] = (unsigned char)(buffer >> bits);
        }
    }
    return (int)len;
}

static int otp_code(const char *secret, int algorithm, int digits, unsigned long long counter, char **out)
{
    const EVP_MD *md = algorithm == 1 ? EVP_sha256() : algorithm == 2 ? EVP_sha512() : EVP_sha1();
    unsigned char key[256], message[8], mac[EVP_MAX_MD_SIZE];
    unsigned int mac_len = 0;
    unsigned long modulo = 1;
    char code[16];
    int key_len = base32_decode(secret, key, sizeof key);
    if (key_len <= 0 || digits < 1 || digits > 9)
        return -1;
    for (int i = 7; i >= 0; i--, counter >>= 8)
        message[i] = (unsigned char)counter;
    if (HMAC(md, key, key_len, message, sizeof message, mac, &mac_len) == NULL)
        return -1;
    int offset = mac[mac_len - 1] & 0x0f;
    unsigned long binary = ((unsigned long)(mac[offset] & 0x7f) << 24) | ((unsigned long)mac[offset + 1] << 16)
                         | ((unsigned long)mac[offset + 2] << 8) | mac[offset + 3];
    for (int i = 0; i < digits; i++)
        modulo *= 10;
    snprintf(code, sizeof code, "%0*lu", digits, binary % modulo);
    return put_string(out, code, strlen(code));
}

int GALVOTIX_HotpCode(const char *secret, int algorithm, int digits, long long counter, char **otpcode)
{
    return otp_code(secret, algorithm, digits, (unsigned long long)counter, otpcode);
}

int GALVOTIX_TotpCode(const char *secret, int algorithm, int digits, int interval, char **otpcode)
{
    if (interval <= 0)
        return -1;
    return otp_code(secret, algorithm, digits, (unsigned long long)(time(NULL) / interval), otpcode);
}

int GALVOTIX_ReleaseCryptoKey(void)
{
    if (crypto_key != NULL) {
        OPENSSL_cleanse(crypto_key, strlen(crypto_key));
        free(crypto_key);
        crypto_key = NULL;
    }
    return 0;
}

int GALVOTIX_SetCryptoKey(const char *key, unsigned int key_len)
{
    (void)key_len;
    GALVOTIX_ReleaseCryptoKey();
    crypto_key = strdup(key);
    return crypto_key == NULL ? -1 : 0;
}

static int derive_key(const unsigned char *salt, unsigned char *key)
{
    if (crypto_key == NULL)
        return -1;
    return PKCS5_PBKDF2_HMAC(crypto_key, (int)strlen(crypto_key), salt, SALT_LEN, KDF_ITERATIONS,
                             EVP_sha256(), KEY_LEN, key) == 1 ? 0 : -1;
}

int GALVOTIX_EncryptB64(const char *plain, unsigned int plain_len, char **cipher, unsigned int *cipher_len,
                        int do_padding, int b64line)
{
    size_t text_len = strlen(plain), data_len = HEAD_LEN + text_len;
    size_t b64_len = (data_len + 2) / 3 * 4, n = 0;
    unsigned char *data = malloc(data_len), key[KEY_LEN];
    char *b64 = malloc(b64_len + 1), *lines = malloc(b64_len * 2 + 1);
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    int len, ret = -1;
    (void)plain_len;
    if (data == NULL || b64 == NULL || lines == NULL || ctx == NULL
        || RAND_bytes(data, SALT_LEN + IV_LEN) != 1 || derive_key(data, key) != 0
        || EVP_EncryptInit_ex(ctx, EVP_aes_256_gcm(), NULL, key, data + SALT_LEN) != 1
        || EVP_EncryptUpdate(ctx, data + HEAD_LEN, &len, (const unsigned char *)plain, (int)text_len) != 1
        || EVP_EncryptFinal_ex(ctx, data + data_len, &len) != 1
        || EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_GET_TAG, TAG_LEN, data + SALT_LEN + IV_LEN) != 1)
        goto done;
    EVP_EncodeBlock((unsigned char *)b64, data, (int)data_len);
    if (!do_padding)
        while (b64_len > 0 && b64[b64_len - 1] == '=')
            b64_len--;
    for (size_t i = 0; i < b64_len; i++) {
        if (b64line > 0 && i > 0 && i % (size_t)b64line == 0)
            lines[n++] = '\n';
        lines[n++] = b64[i];
    }
    ret = put_string(cipher, lines, n);
    *cipher_len = (unsigned int)n;
done:
    OPENSSL_cleanse(key, sizeof key);
    EVP_CIPHER_CTX_free(ctx);
    free(data);
    free(b64);
    free(lines);
    return ret;
}

int GALVOTIX_DecryptB64(const char *cipher, unsigned int cipher_len, char **plain, unsigned int *plain_len,
                        int do_padding)
{
    size_t text_len = strlen(cipher), n = 0;
    char *b64 = malloc(text_len + 4);
    unsigned char *data = malloc(text_len / 4 * 3 + 3), *text = NULL, key[KEY_LEN];
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    int data_len, len, ret = -1;
    (void)cipher_len;
    (void)do_padding;
    if (b64 == NULL || data == NULL || ctx == NULL)
        goto done;
    for (size_t i = 0; i < text_len; i++)
        if (!isspace((unsigned char)cipher[i]))
            b64[n++] = cipher[i];
    while (n % 4 != 0)
        b64[n++] = '=';
    data_len = EVP_DecodeBlock(data, (unsigned char *)b64, (int)n);
    for (size_t i = n; data_len > 0 && i > 0 && b64[i - 1] == '='; i--)
        data_len--;
    if (data_len < HEAD_LEN || (text = malloc((size_t)data_len - HEAD_LEN + 1)) == NULL
        || derive_key(data, key) != 0
        || EVP_DecryptInit_ex(ctx, EVP_aes_256_gcm(), NULL, key, data + SALT_LEN) != 1
        || EVP_DecryptUpdate(ctx, text, &len, data + HEAD_LEN, data_len - HEAD_LEN) != 1
        || EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_SET_TAG, TAG_LEN, data + SALT_LEN + IV_LEN) != 1
        || EVP_DecryptFinal_ex(ctx, text + len, &len) != 1)
        goto done;
    ret = put_string(plain, (const char *)text, (size_t)data_len - HEAD_LEN);
    *plain_len = (unsigned int)(data_len - HEAD_LEN);
done:
    OPENSSL_cleanse(key, sizeof key);
    EVP_CIPHER_CTX_free(ctx);
    free(b64);
    free(data);
    free(text);
    return ret;
}

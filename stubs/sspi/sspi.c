/*
 * Stand-in of security.dll (SSPI) for Linux, built into security.dll.so, the name .NET loads
 * for [DllImport("security.dll")]. It is a plain stand-in of the NTLM package, not the NTLM
 * algorithm, and it authenticates against no domain: its messages are NTLM-shaped ("NTLMSSP\0",
 * types 1, 2 and 3), a server context draws a fresh random challenge, and the client's
 * AUTHENTICATE carries its user and domain and a response keyed on the challenge and the
 * password. The server's last leg checks that response against the password of its own
 * credentials. Functions take the argument types that the library's imports pass.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/random.h>

#define EXPORT __attribute__((visibility("default")))

#define SEC_E_OK 0
#define SEC_I_CONTINUE_NEEDED 0x00090312
#define SEC_E_INSUFFICIENT_MEMORY ((int)0x80090300)
#define SEC_E_INVALID_HANDLE ((int)0x80090301)
#define SEC_E_SECPKG_NOT_FOUND ((int)0x80090305)
#define SEC_E_INVALID_TOKEN ((int)0x80090308)
#define SEC_E_LOGON_DENIED ((int)0x8009030C)
#define SEC_E_BUFFER_TOO_SMALL ((int)0x80090321)

#define SECBUFFER_TOKEN 2
#define SEC_WINNT_AUTH_IDENTITY_ANSI 1

/* NEGOTIATE_UNICODE | REQUEST_TARGET | NEGOTIATE_NTLM | NEGOTIATE_ALWAYS_SIGN */
#define NTLM_FLAGS 0x00008205
#define RESPONSE_LENGTH 24
#define MAX_NAME 256

typedef struct {
	uintptr_t dwLower, dwUpper;
} SecHandle;

typedef struct {
	uint32_t cbBuffer, BufferType;
	void *pvBuffer;
} SecBuffer;

typedef struct {
	uint32_t ulVersion, cBuffers;
	SecBuffer *pBuffers;
} SecBufferDesc;

typedef struct {
	void *User;
	uint32_t UserLength;
	void *Domain;
	uint32_t DomainLength;
	void *Password;
	uint32_t PasswordLength;
	uint32_t Flags;
} SEC_WINNT_AUTH_IDENTITY;

/* A UTF-16 string of the identity. */
typedef struct {
	uint16_t text[MAX_NAME];
	uint32_t length;
} name;

#define CREDENTIALS_TAG 0x43524544
#define CONTEXT_TAG 0x43545854

typedef struct {
	name user, domain, password;
} credentials;

typedef struct {
	int challenged;
	uint8_t challenge[8];
} context;

static void copy_name(name *to, const void *from, uint32_t length, uint32_t flags)
{
	to->length = (from && length < MAX_NAME) ? length : 0;
	for (uint32_t k = 0; k < to->length; k++)
		to->text[k] = (flags & SEC_WINNT_AUTH_IDENTITY_ANSI) ? ((const uint8_t *)from)[k] : ((const uint16_t *)from)[k];
}

static void *lookup(SecHandle *handle, uintptr_t tag)
{
	return handle && handle->dwUpper == tag ? (void *)handle->dwLower : NULL;
}

EXPORT int AcquireCredentialsHandle(const char *principal, const char *package, int usage, void *logonId, SEC_WINNT_AUTH_IDENTITY *identity,
	uint32_t getKeyFunction, uint32_t getKeyArgument, SecHandle *handle, void *expiry)
{
	credentials *c;

	if (!package || strcasecmp(package, "NTLM") != 0)
		return SEC_E_SECPKG_NOT_FOUND;
	if (!handle)
		return SEC_E_INVALID_HANDLE;
	if (!(c = calloc(1, sizeof *c)))
		return SEC_E_INSUFFICIENT_MEMORY;
	if (identity) {
		copy_name(&c->user, identity->User, identity->UserLength, identity->Flags);
		copy_name(&c->domain, identity->Domain, identity->DomainLength, identity->Flags);
		copy_name(&c->password, identity->Password, identity->PasswordLength, identity->Flags);
	}
	handle->dwLower = (uintptr_t)c;
	handle->dwUpper = CREDENTIALS_TAG;
	return SEC_E_OK;
}

/* Frees the handle if it carries the tag, and clears it. */
static int free_handle(SecHandle *handle, uintptr_t tag)
{
	if (!lookup(handle, tag))
		return SEC_E_INVALID_HANDLE;
	free((void *)handle->dwLower);
	handle->dwLower = handle->dwUpper = 0;
	return SEC_E_OK;
}

EXPORT int FreeCredentialsHandle(SecHandle *handle)
{
	return free_handle(handle, CREDENTIALS_TAG);
}

EXPORT int DeleteSecurityContext(SecHandle *handle)
{
	return free_handle(handle, CONTEXT_TAG);
}

static SecBuffer *token_buffer(SecBufferDesc *desc)
{
	for (uint32_t k = 0; desc && k < desc->cBuffers; k++)
		if (desc->pBuffers[k].BufferType == SECBUFFER_TOKEN)
			return &desc->pBuffers[k];
	return NULL;
}

static uint32_t get32(const uint8_t *m)
{
	return m[0] | m[1] << 8 | m[2] << 16 | (uint32_t)m[3] << 24;
}

/* The type of an NTLM message in the input, or 0 when it is none. */
static int message_type(SecBuffer *in)
{
	const uint8_t *m = in ? in->pvBuffer : NULL;

	if (!m || in->cbBuffer < 12 || memcmp(m, "NTLMSSP", 8) != 0)
		return 0;
	return get32(m + 8);
}

static void put16(uint8_t *m, int value)
{
	m[0] = value;
	m[1] = value >> 8;
}

static void put32(uint8_t *m, uint32_t value)
{
	put16(m, value);
	put16(m + 2, value >> 16);
}

/* Writes a security buffer header at at and its data at *end. */
static void put_field(uint8_t *m, int at, uint32_t *end, const void *data, uint32_t length)
{
	put16(m + at, length);
	put16(m + at + 2, length);
	put32(m + at + 4, *end);
	memcpy(m + *end, data, length);
	*end += length;
}

/* Finds a security buffer's data inside the message, or NULL when it lies outside. */
static const uint8_t *get_field(SecBuffer *in, int at, uint32_t *length)
{
	const uint8_t *m = in->pvBuffer;
	uint32_t offset = get32(m + at + 4);

	*length = m[at] | m[at + 1] << 8;
	return offset <= in->cbBuffer && *length <= in->cbBuffer - offset ? m + offset : NULL;
}

static int send_token(SecBufferDesc *output, const uint8_t *message, uint32_t length, int status)
{
	SecBuffer *out = token_buffer(output);

	if (!out)
		return SEC_E_INVALID_TOKEN;
	if (out->cbBuffer < length)
		return SEC_E_BUFFER_TOO_SMALL;
	memcpy(out->pvBuffer, message, length);
	out->cbBuffer = length;
	return status;
}

static void start_message(uint8_t *m, int type)
{
	memcpy(m, "NTLMSSP", 8);
	put32(m + 8, type);
}

/* The response: FNV-1a over the challenge and the password, in three seeded blocks. */
static void respond(const uint8_t challenge[8], const name *password, uint8_t response[RESPONSE_LENGTH])
{
	for (int block = 0; block < RESPONSE_LENGTH / 8; block++) {
		uint64_t h = 0xcbf29ce484222325ull ^ (uint64_t)block;
		for (int k = 0; k < 8; k++)
			h = (h ^ challenge[k]) * 0x100000001b3ull;
		for (uint32_t k = 0; k < password->length; k++)
			h = (((h ^ (password->text[k] & 0xff)) * 0x100000001b3ull) ^ (password->text[k] >> 8)) * 0x100000001b3ull;
		for (int k = 0; k < 8; k++)
			response[block * 8 + k] = h >> (8 * k);
	}
}

static context *new_context(SecHandle *handle)
{
	context *x = handle ? calloc(1, sizeof *x) : NULL;

	if (x) {
		handle->dwLower = (uintptr_t)x;
		handle->dwUpper = CONTEXT_TAG;
	}
	return x;
}

/* Client: no context gives a NEGOTIATE; a CHALLENGE on the context gives the AUTHENTICATE. */
EXPORT int InitializeSecurityContext(SecHandle *credential, SecHandle *handle, const char *target, uint32_t requirements, uint32_t reserved1,
	uint32_t representation, SecBufferDesc *input, uint32_t reserved2, SecHandle *newHandle, SecBufferDesc *output, uint32_t *attributes, uint64_t *expiry)
{
	credentials *c = lookup(credential, CREDENTIALS_TAG);
	uint8_t m[64 + RESPONSE_LENGTH + 4 * MAX_NAME] = { 0 }, response[RESPONSE_LENGTH];
	SecBuffer *in = token_buffer(input);
	uint32_t end = 64;

	if (!c)
		return SEC_E_INVALID_HANDLE;
	if (!handle) {
		if (!new_context(newHandle))
			return SEC_E_INVALID_HANDLE;
		start_message(m, 1);
		put32(m + 12, NTLM_FLAGS);
		put32(m + 20, 32);
		put32(m + 28, 32);
		return send_token(output, m, 32, SEC_I_CONTINUE_NEEDED);
	}
	if (!lookup(handle, CONTEXT_TAG))
		return SEC_E_INVALID_HANDLE;
	if (message_type(in) != 2 || in->cbBuffer < 32)
		return SEC_E_INVALID_TOKEN;

	respond((const uint8_t *)in->pvBuffer + 24, &c->password, response);
	start_message(m, 3);
	put_field(m, 12, &end, "", 0);
	put_field(m, 20, &end, response, RESPONSE_LENGTH);
	put_field(m, 28, &end, c->domain.text, c->domain.length * 2);
	put_field(m, 36, &end, c->user.text, c->user.length * 2);
	put_field(m, 44, &end, "", 0);
	put_field(m, 52, &end, "", 0);
	put32(m + 60, NTLM_FLAGS);
	if (newHandle && newHandle != handle)
		*newHandle = *handle;
	return send_token(output, m, end, SEC_E_OK);
}

/* Server: a NEGOTIATE gives a CHALLENGE; the AUTHENTICATE is then accepted or refused. */
EXPORT int AcceptSecurityContext(SecHandle *credential, SecHandle *handle, SecBufferDesc *input, uint32_t requirements, uint32_t representation,
	SecHandle *newHandle, SecBufferDesc *output, uint32_t *attributes, uint64_t *expiry)
{
	credentials *c = lookup(credential, CREDENTIALS_TAG);
	context *x = lookup(handle, CONTEXT_TAG);
	SecBuffer *in = token_buffer(input);
	uint8_t m[48] = { 0 }, expected[RESPONSE_LENGTH];
	const uint8_t *response;
	uint32_t length;

	if (!c)
		return SEC_E_INVALID_HANDLE;
	switch (message_type(in)) {
	case 1:
		if (!x && !(x = new_context(newHandle)))
			return SEC_E_INVALID_HANDLE;
		if (newHandle && handle && newHandle != handle)
			*newHandle = *handle;
		if (getrandom(x->challenge, sizeof x->challenge, 0) != sizeof x->challenge)
			return SEC_E_INSUFFICIENT_MEMORY;
		x->challenged = 1;
		start_message(m, 2);
		put32(m + 16, 48);
		put32(m + 20, NTLM_FLAGS);
		memcpy(m + 24, x->challenge, 8);
		put32(m + 44, 48);
		return send_token(output, m, sizeof m, SEC_I_CONTINUE_NEEDED);
	case 3:
		if (!x || !x->challenged || in->cbBuffer < 64 || !(response = get_field(in, 20, &length)))
			return SEC_E_INVALID_TOKEN;
		/* A challenge answers one AUTHENTICATE only. */
		x->challenged = 0;
		respond(x->challenge, &c->password, expected);
		if (length != RESPONSE_LENGTH || memcmp(response, expected, RESPONSE_LENGTH) != 0)
			return SEC_E_LOGON_DENIED;
		return send_token(output, m, 0, SEC_E_OK);
	default:
		return SEC_E_INVALID_TOKEN;
	}
}

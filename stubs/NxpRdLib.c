/* Stand-in for NXP's reader library NxpRdLib.dll and the RC663 reader chip of
 * the handheld, with the cards that lie in its field, built into libNxpRdLib.so.
 * Only the members the project calls. The field is the text file named by
 * NXPRDLIB_FIELD, read when the reader is first initialised: one card a line,
 * "<type> <UID as the program lists it, last byte first>", '#' starts a comment.
 * Types: 15693 (ISO15693 tag, 28 blocks of 4 bytes), S50 and S70 (MIFARE Classic
 * 1K and 4K), MFUL (MIFARE Ultralight). Card memory lives as long as the process. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_CARDS 32
#define PAL_MIFARE 0x0700
#define PAL_SLI15693 0x0A00
#define HAL 0x0200
#define IO_TIMEOUT 0x01
#define COLLISION_ERROR 0x03
#define PROTOCOL_ERROR 0x06
#define AUTH_ERROR 0x07
#define INTERFACE_ERROR 0x0B
#define INVALID_PARAMETER 0x21
#define INTERNAL_ERROR 0x7F

enum { T15693, S50, S70, MFUL };
static const struct { const char *name; int uid_len, blocks, sak, atqa; } kinds[] = {
    { "15693", 8, 28, 0, 0 }, { "S50", 4, 64, 0x08, 0x04 }, { "S70", 4, 256, 0x18, 0x02 }, { "MFUL", 7, 0, 0x00, 0x44 },
};

typedef struct {
    int type, halted;
    uint8_t uid[8];
    uint8_t mem[256 * 16];
} card_t;

static card_t cards[MAX_CARDS];
static int count = -1, field_on;
static card_t *tag15693, *cardA; /* the selected ISO15693 tag and ISO14443A card */
static uint8_t uid15693[8];
static struct { uint64_t mask; int len, slot; } round15693;
static int open_sector = -1, transfer_ready, transfer_value;
static uint8_t transfer_addr;
static void *open_port;

static int trailer(int block) { return block < 128 ? block | 3 : block | 15; }
static int sector(int block) { return block < 128 ? block / 4 : 32 + (block - 128) / 16; }

static void load_field(void)
{
    if (count >= 0) return;
    count = 0;
    const char *path = getenv("NXPRDLIB_FIELD");
    FILE *f = path ? fopen(path, "r") : 0;
    char line[256], type[16], hex[32];
    while (f && count < MAX_CARDS && fgets(line, sizeof line, f)) {
        line[strcspn(line, "#")] = 0;
        if (sscanf(line, "%15s %31s", type, hex) != 2) continue;
        card_t *c = &cards[count];
        memset(c, 0, sizeof *c);
        for (c->type = T15693; c->type <= MFUL && strcmp(type, kinds[c->type].name); c->type++) {}
        int n = strlen(hex) / 2;
        if (c->type > MFUL || n != kinds[c->type].uid_len) continue;
        for (int i = 0; i < n; i++) sscanf(hex + 2 * (n - 1 - i), "%2hhx", &c->uid[i]);
        if (c->type == S50 || c->type == S70) {
            memcpy(c->mem, c->uid, 4);
            c->mem[4] = c->uid[0] ^ c->uid[1] ^ c->uid[2] ^ c->uid[3];
            c->mem[5] = kinds[c->type].sak;
            c->mem[6] = kinds[c->type].atqa;
            for (int b = 3; b < kinds[c->type].blocks; b = trailer(b + 1))
                memcpy(c->mem + 16 * b, "\xFF\xFF\xFF\xFF\xFF\xFF\xFF\x07\x80\x69\xFF\xFF\xFF\xFF\xFF\xFF", 16);
        }
        count++;
    }
    if (f) fclose(f);
}

/* Switching the field on or off resets every card: none halted, none selected. */
static void field(int on)
{
    load_field();
    field_on = on;
    for (int i = 0; i < count; i++) cards[i].halted = 0;
    tag15693 = cardA = 0;
    open_sector = -1;
    transfer_ready = 0;
}

/* ---- ISO15693 ---- */

int ISO15693_Init(void) { field(1); return 1; }
int ISO15693_Release(void) { field(0); return 1; }

static uint64_t uid64(const uint8_t *uid)
{
    uint64_t v = 0;
    for (int i = 0; i < 8; i++) v |= (uint64_t)uid[i] << 8 * i;
    return v;
}

/* The tags that answer in the round's current slot; with the reader released, its HAL fails. */
static int answer(uint8_t *dsfid, uint8_t *uid)
{
    card_t *found = 0;
    int n = 0;
    if (!field_on) return HAL | INTERNAL_ERROR;
    if (round15693.len > 60) return PAL_SLI15693 | IO_TIMEOUT;
    uint64_t low = (1ULL << round15693.len) - 1;
    for (int i = 0; i < count; i++) {
        uint64_t u = uid64(cards[i].uid);
        if (cards[i].type == T15693 && !((u ^ round15693.mask) & low) && ((u >> round15693.len) & 0xF) == (uint64_t)round15693.slot)
            found = &cards[i], n++;
    }
    if (n != 1) return PAL_SLI15693 | (n ? COLLISION_ERROR : IO_TIMEOUT);
    *dsfid = 0;
    memcpy(uid, found->uid, 8);
    return 0;
}

int ISO15693_Inventory(uint8_t flags, uint8_t afi, const uint8_t *mask, uint8_t masklen, uint8_t *dsfid, uint8_t *uid)
{
    round15693.mask = 0;
    for (int i = 0; i < (masklen + 7) / 8 && i < 8; i++) round15693.mask |= (uint64_t)mask[i] << 8 * i;
    round15693.len = masklen;
    round15693.slot = 0;
    return answer(dsfid, uid);
}

int ISO15693_SendEof(uint8_t option, uint8_t *dsfid, uint8_t *uid, uint8_t *uidlen, uint8_t *data, uint16_t *datalen)
{
    round15693.slot++;
    *datalen = 0;
    return answer(dsfid, uid);
}

int ISO15693_SetUID(const uint8_t *uid) { memcpy(uid15693, uid, 8); return 0; }

int ISO15693_Select(void)
{
    tag15693 = 0;
    for (int i = 0; field_on && i < count; i++)
        if (cards[i].type == T15693 && !memcmp(cards[i].uid, uid15693, 8)) tag15693 = &cards[i];
    return tag15693 ? 0 : PAL_SLI15693 | IO_TIMEOUT;
}

int ISO15693_GetSysInfo(uint8_t *rx, uint16_t *rxlen)
{
    if (!tag15693) return PAL_SLI15693 | IO_TIMEOUT;
    memset(rx, 0, 14);
    rx[0] = 0x0F;
    memcpy(rx + 1, tag15693->uid, 8);
    rx[11] = kinds[T15693].blocks - 1;
    rx[12] = 4 - 1;
    *rxlen = 14;
    return 0;
}

int ISO15693_ReadSingleBlock(uint8_t option, uint8_t block, uint8_t *rx, uint16_t *rxlen)
{
    if (!tag15693) return PAL_SLI15693 | IO_TIMEOUT;
    if (block >= kinds[T15693].blocks) return PAL_SLI15693 | PROTOCOL_ERROR;
    memcpy(rx, tag15693->mem + 4 * block, 4);
    *rxlen = 4;
    return 0;
}

int ISO15693_WriteSingleBlock(uint8_t option, uint8_t block, const uint8_t *tx, uint16_t txlen)
{
    if (!tag15693) return PAL_SLI15693 | IO_TIMEOUT;
    if (block >= kinds[T15693].blocks || txlen != 4) return PAL_SLI15693 | PROTOCOL_ERROR;
    memcpy(tag15693->mem + 4 * block, tx, 4);
    return 0;
}

/* ---- ISO14443A and MIFARE ---- */

int Rc663ISO14443P3A_Init(void) { field(1); return 1; }
void Rc66314443P3A_Release(void) { field(0); }
void Rc66314443P3A_Reset(void) { field(1); }

/* With no UID: activates a card that is not halted and halts it. With a UID: wakes the halted cards and selects it. */
int Rc663ISO14443P3A_ActiveCard(const uint8_t *uidIn, uint8_t uidInLen, uint8_t *uidOut, uint8_t *uidOutLen, uint8_t *sak, uint8_t *more)
{
    card_t *found = 0;
    cardA = 0;
    open_sector = -1;
    transfer_ready = 0;
    for (int i = 0; field_on && i < count; i++) {
        card_t *c = &cards[i];
        if (c->type == T15693) continue;
        if (uidInLen) c->halted = 0;
        if (uidInLen ? !found && uidInLen <= kinds[c->type].uid_len && !memcmp(c->uid, uidIn, uidInLen) : !c->halted) {
            if (found) *more = 1;
            else found = c, *more = 0;
        }
    }
    if (!found) {
        if (!uidInLen) *uidOutLen = 0;
        return uidInLen ? 0x01 : 0x05;
    }
    if (uidInLen) cardA = found;
    else found->halted = 1;
    memcpy(uidOut, found->uid, kinds[found->type].uid_len);
    *uidOutLen = kinds[found->type].uid_len;
    *sak = kinds[found->type].sak;
    return 0;
}

int Rc663MfcAuth(uint8_t block, uint8_t keytype, const uint8_t *key, const uint8_t *uid, uint8_t uidlen)
{
    int keyB = keytype == 0x0B || keytype == 0x61;
    open_sector = -1;
    transfer_ready = 0;
    if (!cardA || cardA->type == MFUL || uidlen != kinds[cardA->type].uid_len || memcmp(uid, cardA->uid, uidlen)) return PAL_MIFARE | IO_TIMEOUT;
    if (block >= kinds[cardA->type].blocks || !(keyB || keytype == 0x0A || keytype == 0x60)) return PAL_MIFARE | INVALID_PARAMETER;
    if (memcmp(key, cardA->mem + 16 * trailer(block) + (keyB ? 10 : 0), 6)) return PAL_MIFARE | AUTH_ERROR;
    open_sector = sector(block);
    return 0;
}

/* The block's bytes when its sector is open. */
static uint8_t *block_of(int block)
{
    return cardA && open_sector == sector(block) && block < kinds[cardA->type].blocks ? cardA->mem + 16 * block : 0;
}

int Rc663MfcRead(uint8_t block, uint8_t *data)
{
    uint8_t *p = block_of(block);
    if (!p) return PAL_MIFARE | AUTH_ERROR;
    memcpy(data, p, 16);
    if (block == trailer(block)) memset(data, 0, 6);
    return 0;
}

int Rc663MfcWrite(uint8_t block, const uint8_t *data)
{
    uint8_t *p = block_of(block);
    if (!p || !block) return PAL_MIFARE | AUTH_ERROR;
    memcpy(p, data, 16);
    return 0;
}

/* Value block: value, its inverse, value (little-endian int32), then address, its inverse, address, its inverse. */
static int get_value(int block, int *value, uint8_t *addr)
{
    uint8_t *p = block_of(block);
    if (!p) return PAL_MIFARE | AUTH_ERROR;
    int32_t v[3];
    memcpy(v, p, 12);
    if (v[0] != v[2] || v[0] != ~v[1] || p[12] != p[14] || p[13] != p[15] || p[12] != (uint8_t)~p[13]) return PAL_MIFARE | PROTOCOL_ERROR;
    *value = v[0];
    *addr = p[12];
    return 0;
}

static int put_value(int block, int value, uint8_t addr)
{
    uint8_t *p = block_of(block);
    if (!p || !block) return PAL_MIFARE | AUTH_ERROR;
    int32_t v[3] = { value, ~value, value };
    memcpy(p, v, 12);
    p[12] = p[14] = addr;
    p[13] = p[15] = ~addr;
    return 0;
}

int Rc663MfcReadValue(uint8_t block, uint8_t *value, uint8_t *addr)
{
    int v, r = get_value(block, &v, addr);
    if (!r) memcpy(value, &v, 4);
    return r;
}

static int int_of(const uint8_t *value)
{
    int v;
    memcpy(&v, value, 4);
    return v;
}

int Rc663MfcWriteValue(uint8_t block, const uint8_t *value, uint8_t addr) { return put_value(block, int_of(value), addr); }

/* Increment, decrement and restore leave their result in the card's transfer buffer. */
static int operate(uint8_t block, int delta)
{
    int r = get_value(block, &transfer_value, &transfer_addr);
    transfer_value += delta;
    transfer_ready = !r;
    return r;
}

int Rc663MfcIncresment(uint8_t block, const uint8_t *value) { return operate(block, int_of(value)); }
int Rc663MfcDecresment(uint8_t block, const uint8_t *value) { return operate(block, -int_of(value)); }
int Rc663MfcRestore(uint8_t block) { return operate(block, 0); }

int Rc663MfcTransfer(uint8_t block)
{
    int r = transfer_ready ? put_value(block, transfer_value, transfer_addr) : PAL_MIFARE | PROTOCOL_ERROR;
    transfer_ready = 0;
    return r;
}

int Rc663MfcIncresmentTransfer(uint8_t src, uint8_t dst, const uint8_t *value)
{
    int r = Rc663MfcIncresment(src, value);
    return r ? r : Rc663MfcTransfer(dst);
}

int Rc663MfcDecresmentTransfer(uint8_t src, uint8_t dst, const uint8_t *value)
{
    int r = Rc663MfcDecresment(src, value);
    return r ? r : Rc663MfcTransfer(dst);
}

/* ---- RC663 bus and hardware layers ---- */

int phbalReg_I2C_Init(void *params, int size) { return 0; }
int phbalReg_OpenPort(void *params) { open_port = params; return 0; }

int phbalReg_ClosePort(void *params)
{
    if (params == open_port) open_port = 0;
    return 0;
}

int phhalHw_Rc663_Init(void *params, uint16_t size, void *bal, uint8_t *regs, uint8_t *tx, uint16_t txsize, uint8_t *rx, uint16_t rxsize)
{
    return bal && bal == open_port ? 0 : HAL | INTERFACE_ERROR;
}

/* Card types: 0x01 ISO14443A, 0x02 ISO14443B, 0x04 ISO15693. */
int phhalHw_ApplyProtocolSettings(void *params, uint8_t type)
{
    return type == 0x01 || type == 0x02 || type == 0x04 ? 0 : HAL | INVALID_PARAMETER;
}

int phhalHw_FieldOff(void *params) { field(0); return 0; }

/*
 * Stand-in for twxapi32.dll, TwixTel's native engine, which is not to be had here.
 * It has the functions RalbeTo's ContactLookupTwixtel calls and searches a data file,
 * directory.txt in the folder given to TwixInitializeEngine: one entry a line, tab-separated
 * name, first name, organisation, street, zip, city, phone. A reverse search finds the entries
 * whose phone number starts with the number asked for (spaces ignored). The entry fields are
 * handed out at the positions the caller reads: 2 name, 4 first name, 11 street, 12 house
 * number, 17 zip, 18 city, 23 and 24 the number.
 * Built as libtwxapi32.so, which Mono loads for "twxapi32.dll".
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_ENTRIES 1024
#define FIELD_COUNT 7
#define LINE_LENGTH 1024

typedef struct { char fields[FIELD_COUNT][LINE_LENGTH / 4]; } entry_t;

static entry_t entries[MAX_ENTRIES];
static int entry_count = 0;
static int found[MAX_ENTRIES];
static int found_count = 0;
static int current = -1;
static char search_phone[LINE_LENGTH];

static void strip_spaces(const char *source, char *target, size_t size)
{
    size_t n = 0;
    for (; *source && n + 1 < size; source++)
        if (*source != ' ' && *source != '\r' && *source != '\n')
            target[n++] = *source;
    target[n] = '\0';
}

int TwixInitializeEngine(const char *path)
{
    char file_name[LINE_LENGTH], line[LINE_LENGTH];
    FILE *file;

    snprintf(file_name, sizeof file_name, "%s/directory.txt", path);
    file = fopen(file_name, "r");
    if (file == NULL)
        return 0;

    entry_count = 0;
    while (entry_count < MAX_ENTRIES && fgets(line, sizeof line, file) != NULL)
    {
        char *field = line, *tab;
        int i;
        if (line[0] == '#' || line[0] == '\n')
            continue;
        line[strcspn(line, "\r\n")] = '\0';
        for (i = 0; i < FIELD_COUNT; i++)
        {
            tab = field ? strchr(field, '\t') : NULL;
            if (tab)
                *tab = '\0';
            snprintf(entries[entry_count].fields[i], sizeof entries[entry_count].fields[i], "%s", field ? field : "");
            field = tab ? tab + 1 : NULL;
        }
        entry_count++;
    }
    fclose(file);
    return 1;
}

int TwixUnInitializeEngine(void)
{
    entry_count = found_count = 0;
    current = -1;
    return 1;
}

int TwixClearSearchEntries(void)
{
    search_phone[0] = '\0';
    found_count = 0;
    current = -1;
    return 1;
}

int TwixSetSearchOnlyInName(int only_in_names) { (void)only_in_names; return 1; }

int TwixSetShowMessages(int show_messages) { (void)show_messages; return 1; }

int TwixSetSearchPhone(const char *phone)
{
    strip_spaces(phone, search_phone, sizeof search_phone);
    return 1;
}

int TwixSearch(void)
{
    char phone[LINE_LENGTH];
    int i;

    found_count = 0;
    if (search_phone[0] == '\0')
        return 0;
    for (i = 0; i < entry_count; i++)
    {
        strip_spaces(entries[i].fields[6], phone, sizeof phone);
        if (strncmp(phone, search_phone, strlen(search_phone)) == 0)
            found[found_count++] = i;
    }
    return found_count;
}

/* Selects the result with that 1-based number for TwixGetMainEntry. */
int TwixGetSearchResult(int id)
{
    if (id < 1 || id > found_count)
        return 0;
    current = found[id - 1];
    return 1;
}

/* Copies field id of the selected result into the caller's buffer of *length characters and
 * sets *length to the characters copied. */
int TwixGetMainEntry(int id, char **buffer, int *length)
{
    const char *value = "";
    const entry_t *entry;
    size_t capacity;

    if (current < 0 || buffer == NULL || *buffer == NULL || length == NULL)
        return 0;
    entry = &entries[current];
    switch (id)
    {
        case 2: value = entry->fields[0]; break;
        case 4: value = entry->fields[1]; break;
        case 11: value = entry->fields[3]; break;
        case 17: value = entry->fields[4]; break;
        case 18: value = entry->fields[5]; break;
        case 23: value = entry->fields[6]; break;
    }
    capacity = strlen(*buffer);
    if ((size_t)*length < capacity)
        capacity = (size_t)*length;
    snprintf(*buffer, capacity + 1, "%s", value);
    *length = (int)strlen(*buffer);
    return 1;
}

/* Stand-in for userenv.dll's DeleteProfile on Mono: removes the folder that the SID's ProfileList entry
   names and that entry, in Mono's registry store (key names lower case on disk). Returns 1 (TRUE), or
   0 (FALSE) when the SID has no profile. */
#define _XOPEN_SOURCE 500
#include <ctype.h>
#include <ftw.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static int removeEntry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    return remove(path);
}

int DeleteProfile(const char *sid, const char *path, const char *machine)
{
    const char *store = getenv("MONO_REGISTRY_PATH") ? getenv("MONO_REGISTRY_PATH") : "/etc/mono/registry";
    char key[4096], values[4200], xml[8192], *start, *end;
    int n = snprintf(key, sizeof key, "%s/LocalMachine/software/microsoft/windows nt/currentversion/profilelist/", store);
    for (int i = 0; sid[i] && n < (int)sizeof key - 1; i++)
        key[n++] = tolower((unsigned char)sid[i]);
    key[n] = 0;
    snprintf(values, sizeof values, "%s/values.xml", key);
    FILE *f = fopen(values, "r");
    if (!f)
        return 0;
    xml[fread(xml, 1, sizeof xml - 1, f)] = 0;
    fclose(f);
    start = strstr(xml, "name=\"ProfileImagePath\"");
    if (start && (start = strchr(start, '>')) && (end = strchr(++start, '<'))) {
        *end = 0;
        nftw(start, removeEntry, 16, FTW_DEPTH | FTW_PHYS);
    }
    nftw(key, removeEntry, 16, FTW_DEPTH | FTW_PHYS);
    return 1;
}

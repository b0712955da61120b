/* Plain stand-in for the three Windows kernel32 geo calls that RegionAndLanguageHelper makes.
 * It answers from this machine's locale (LC_ALL, else LC_MESSAGES, else LANG, e.g. "en_US.UTF-8").
 * A geo id here is the locale's two-letter region code packed into an int; GEO_FRIENDLYNAME
 * answers that region code, which is the region name that .NET's RegionInfo takes on this platform.
 * Built as kernel32.dll.so, the name .NET probes for DllImport("kernel32.dll") on Linux. */
#include <ctype.h>
#include <stdlib.h>
#include <string.h>

#define GEOID_NOT_AVAILABLE -1
#define LOCALE_USER_DEFAULT 0x0400
#define GEO_FRIENDLYNAME 4

static const char *locale_name(void)
{
    const char *names[] = { "LC_ALL", "LC_MESSAGES", "LANG" };
    for (int i = 0; i < 3; i++) {
        const char *value = getenv(names[i]);
        if (value && *value)
            return value;
    }
    return "";
}

int GetUserGeoID(int geoClass)
{
    (void)geoClass;
    const char *locale = locale_name();
    const char *region = strchr(locale, '_');
    if (!region || !isalpha((unsigned char)region[1]) || !isalpha((unsigned char)region[2]))
        return GEOID_NOT_AVAILABLE;
    return (toupper((unsigned char)region[1]) << 8) | toupper((unsigned char)region[2]);
}

int GetUserDefaultLCID(void)
{
    return LOCALE_USER_DEFAULT;
}

/* The caller's StringBuilder is marshalled as an ANSI string. Returns the characters written with the terminating zero, or 0 when there is no answer. */
int GetGeoInfo(int geoId, int geoType, char *data, int cchData, int langId)
{
    (void)langId;
    if (geoId == GEOID_NOT_AVAILABLE || geoType != GEO_FRIENDLYNAME || cchData < 3)
        return 0;
    data[0] = (char)((geoId >> 8) & 0xFF);
    data[1] = (char)(geoId & 0xFF);
    data[2] = 0;
    return 3;
}

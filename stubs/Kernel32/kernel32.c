/*
 * Stands for the one Win32 kernel32 function the scanner service calls (GetTimeZoneInformation,
 * ScannerService.GetServerZone), for Mono on Linux: it fills a TIME_ZONE_INFORMATION block from
 * this machine's time zone (TZ, else /etc/localtime) through the C library. Built by start.sh
 * (cc -shared) into stubs/Kernel32/bin/libkernel32.so; ObnoLix.dll.config maps "kernel32.dll" to it.
 */
#include <stdint.h>
#include <string.h>
#include <time.h>

/* Win32 SYSTEMTIME: eight 16-bit fields. */
typedef struct {
    uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

/* Win32 TIME_ZONE_INFORMATION: biases in minutes (UTC = local + bias), UTF-16 names. */
typedef struct {
    int32_t Bias;
    uint16_t StandardName[32];
    SYSTEMTIME StandardDate;
    int32_t StandardBias;
    uint16_t DaylightName[32];
    SYSTEMTIME DaylightDate;
    int32_t DaylightBias;
} TIME_ZONE_INFORMATION;

#define TIME_ZONE_ID_UNKNOWN 0
#define TIME_ZONE_ID_STANDARD 1
#define TIME_ZONE_ID_DAYLIGHT 2

static void copy_name(uint16_t *to, const char *from)
{
    int i = 0;
    if (from)
        for (; i < 31 && from[i]; i++)
            to[i] = (unsigned char)from[i];
    to[i] = 0;
}

static int is_dst(time_t t)
{
    struct tm tm;
    localtime_r(&t, &tm);
    return tm.tm_isdst > 0;
}

static long offset_of(time_t t)
{
    struct tm tm;
    localtime_r(&t, &tm);
    return tm.tm_gmtoff;
}

/* The first second in [from, to) whose daylight flag differs from that of from, or 0. */
static time_t next_change(time_t from, time_t to)
{
    int start = is_dst(from);
    time_t t;
    for (t = from; t < to; t += 86400)
        if (is_dst(t) != start)
            break;
    if (t >= to)
        return 0;
    time_t lo = t - 86400, hi = t; /* is_dst(lo) == start, is_dst(hi) != start */
    while (hi - lo > 1) {
        time_t mid = lo + (hi - lo) / 2;
        if (is_dst(mid) == start)
            lo = mid;
        else
            hi = mid;
    }
    return hi;
}

/* A transition as Win32 gives a yearly rule: month, weekday, its week in the month (5 = last),
   and the local time (before the change) at which it happens. */
static void rule_of(time_t change, SYSTEMTIME *st)
{
    time_t local = change + offset_of(change - 1);
    struct tm tm;
    static const int days[] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    gmtime_r(&local, &tm);
    int year = tm.tm_year + 1900;
    int mdays = days[tm.tm_mon] + (tm.tm_mon == 1 && (year % 4 == 0 && (year % 100 != 0 || year % 400 == 0)));
    memset(st, 0, sizeof(*st));
    st->wMonth = tm.tm_mon + 1;
    st->wDayOfWeek = tm.tm_wday;
    st->wDay = tm.tm_mday + 7 > mdays ? 5 : (tm.tm_mday - 1) / 7 + 1;
    st->wHour = tm.tm_hour;
    st->wMinute = tm.tm_min;
    st->wSecond = tm.tm_sec;
}

int GetTimeZoneInformation(TIME_ZONE_INFORMATION *info)
{
    time_t now = time(NULL);
    struct tm tm;
    tzset();
    localtime_r(&now, &tm);

    /* This year's changes of the daylight flag, from 1 January (UTC) on. */
    struct tm jan = { 0 };
    jan.tm_year = tm.tm_year;
    jan.tm_mday = 1;
    time_t year_start = timegm(&jan);
    time_t year_end = year_start + 366 * 86400;
    time_t first = next_change(year_start, year_end);
    time_t second = first ? next_change(first, year_end) : 0;

    memset(info, 0, sizeof(*info));
    copy_name(info->StandardName, tzname[0]);
    copy_name(info->DaylightName, tzname[1]);
    if (!first) {
        /* No daylight saving this year: one offset all year. */
        info->Bias = (int32_t)(-offset_of(now) / 60);
        return TIME_ZONE_ID_UNKNOWN;
    }
    time_t to_dst = is_dst(first) ? first : second;
    time_t to_std = is_dst(first) ? second : first;
    long std_offset = offset_of(is_dst(first) ? first - 1 : first);
    long dst_offset = offset_of(is_dst(first) ? first : first - 1);
    info->Bias = (int32_t)(-std_offset / 60);
    info->DaylightBias = (int32_t)(-(dst_offset - std_offset) / 60);
    if (to_dst)
        rule_of(to_dst, &info->DaylightDate);
    if (to_std)
        rule_of(to_std, &info->StandardDate);
    return tm.tm_isdst > 0 ? TIME_ZONE_ID_DAYLIGHT : TIME_ZONE_ID_STANDARD;
}

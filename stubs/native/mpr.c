/* Stands in for mpr.dll's WNetGetConnection (021's client-drive fix-up): no drive letter is a network connection
   here, so every name answers ERROR_NOT_CONNECTED. */
#include <stdint.h>

#define ERROR_NOT_CONNECTED 2250

int32_t WNetGetConnection(const void *localName, void *remoteName, int32_t *length)
{
    (void)localName; (void)remoteName; (void)length;
    return ERROR_NOT_CONNECTED;
}

int32_t WNetGetConnectionW(const void *localName, void *remoteName, int32_t *length)
{
    (void)localName; (void)remoteName; (void)length;
    return ERROR_NOT_CONNECTED;
}

/* Stands in for shell32.dll: SHGetSpecialFolderPath and SHChangeNotify. This host has no all-users shell folders, so, like the managed special-folder calls here, SHGetSpecialFolderPath gives an empty path. */
int SHGetSpecialFolderPath(void *hwndOwner, char *lpszPath, int nFolder, int fCreate)
{
    (void)hwndOwner; (void)nFolder; (void)fCreate;
    lpszPath[0] = '\0';
    return 0;
}

/* SHChangeNotify: there is no shell here to tell of changed associations or folders. */
void SHChangeNotify(int wEventId, unsigned int uFlags, const void *dwItem1, const void *dwItem2)
{
    (void)wEventId; (void)uFlags; (void)dwItem1; (void)dwItem2;
}

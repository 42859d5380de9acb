/* Stands in for shell32.dll: SHGetSpecialFolderPath. This host has no all-users shell folders, so, like the managed special-folder calls here, it gives an empty path. */
int SHGetSpecialFolderPath(void *hwndOwner, char *lpszPath, int nFolder, int fCreate)
{
    (void)hwndOwner; (void)nFolder; (void)fCreate;
    lpszPath[0] = '\0';
    return 0;
}

/* Stands in for rundll32.exe, the Windows host that runs an entry point of a DLL (021 starts it with
   "shell32.dll,OpenAs_RunDLL <file>" to show the "choose program" dialog). There is no shell dialog here: it
   records what it was asked, one line of its arguments per run, in $TMPDIR/rundll32.log (else /tmp), and ends with 0. */
#include <stdio.h>
#include <stdlib.h>

int main(int argc, char **argv)
{
    const char *dir = getenv("TMPDIR");
    char path[4096];
    FILE *f;
    int i;
    snprintf(path, sizeof path, "%s/rundll32.log", dir && *dir ? dir : "/tmp");
    if (!(f = fopen(path, "a")))
        return 1;
    for (i = 1; i < argc; i++)
        fprintf(f, "%s%s", i > 1 ? " " : "", argv[i]);
    fputc('\n', f);
    fclose(f);
    return 0;
}

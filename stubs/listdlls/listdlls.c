/*
 * Stand-in for the listdlls.exe tool that Util.CallListDlls and Util.GetKillPIDByDirPath run as
 * "listdlls.exe -d NAME": one line "<name> pid: <PID>" for each process that has a file of that
 * name mapped (/proc/PID/maps; Mono maps a managed exe too). A NAME ending in '~' (the callers'
 * 8.3 form of a long .ocx name) matches file names that begin with what comes before it.
 */
#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static int matches(const char *file, const char *name)
{
    size_t n = strlen(name);
    if (n > 0 && name[n - 1] == '~')
        return strncasecmp(file, name, n - 1) == 0;
    return strcasecmp(file, name) == 0;
}

int main(int argc, char **argv)
{
    DIR *proc;
    struct dirent *entry;
    if (argc < 3 || strcmp(argv[1], "-d") != 0)
    {
        fprintf(stderr, "usage: listdlls.exe -d NAME\n");
        return 1;
    }
    proc = opendir("/proc");
    while (proc && (entry = readdir(proc)) != NULL)
    {
        char path[300], line[4096];
        FILE *maps;
        if (!isdigit((unsigned char)entry->d_name[0]))
            continue;
        snprintf(path, sizeof path, "/proc/%s/maps", entry->d_name);
        if ((maps = fopen(path, "r")) == NULL)
            continue;
        while (fgets(line, sizeof line, maps))
        {
            char *file = strrchr(line, '/');
            if (!file)
                continue;
            file++;
            file[strcspn(file, "\n")] = '\0';
            if (matches(file, argv[2]))
            {
                printf("%s pid: %s\n", file, entry->d_name);
                break;
            }
        }
        fclose(maps);
    }
    if (proc)
        closedir(proc);
    return 0;
}

/* Stand-in for the scenario creator (ScenarioCreator/PlagueIncSC.exe), the separate editor program the
 * game launches: it says what it is, with its process id, on standard error and in its log
 * (scenario-creator.log in the folder GAME_DATA_DIR names, when set), and ends. */
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

int main(void)
{
    char line[200], path[4096];
    snprintf(line, sizeof line, "scenario creator stand-in: started (process %d); the scenario creator itself is a separate program, not on this machine\n", (int)getpid());
    fputs(line, stderr);
    const char *dir = getenv("GAME_DATA_DIR");
    if (dir != NULL && *dir != '\0')
    {
        snprintf(path, sizeof path, "%s/scenario-creator.log", dir);
        FILE *log = fopen(path, "a");
        if (log != NULL)
        {
            fputs(line, log);
            fclose(log);
        }
    }
    return 0;
}

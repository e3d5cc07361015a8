/* Stand-in for the scenario creator (ScenarioCreator/PlagueIncSC.exe), the separate editor program the
 * game launches: it says on standard error what it is, with its process id, and ends. */
#include <stdio.h>
#include <unistd.h>

int main(void)
{
    fprintf(stderr, "scenario creator stand-in: started (process %d); the scenario creator itself is a separate program, not on this machine\n", (int)getpid());
    return 0;
}

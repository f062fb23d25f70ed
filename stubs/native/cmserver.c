/* Stand-in for CmServer.exe, the communication platform's server process that the communication
 * engine starts from the install path and looks for by name (001 Driver/CommunicationApiWrapper.cs).
 * It does nothing but run, and ends when the process that started it ends. */
#include <signal.h>
#include <unistd.h>

int main(void)
{
    pid_t parent = getppid();
    signal(SIGHUP, SIG_IGN);
    while (getppid() == parent)
        sleep(1);
    return 0;
}

/* Stand-in for Windows' kernel32.dll outside Windows: only Sleep, the one function that
   IXVEVO.Libraries.Win32Api.Kernel32Dll calls. The library's build compiles it into libkernel32.so,
   and IXVEVO.Libraries.dll.config maps kernel32.dll to it under Mono. */
#include <unistd.h>

void Sleep(unsigned int dwMilliseconds)
{
    usleep((useconds_t)dwMilliseconds * 1000);
}

/*
 * Exposes the Windows Sleep function, which blocks the calling thread for the given number of
 * milliseconds.
 */
using System.Runtime.InteropServices;

namespace IXVEVO.Libraries.Win32Api
{
    public class Kernel32Dll
    {
        [DllImport("kernel32.dll")]
        public static extern void Sleep(uint dwMilliseconds);
    }
}

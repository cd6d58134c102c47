/*
 * Declares user32 imports for posting a window message and registering a named message. WM_SHOWME
 * holds the id registered for that name when the class is first initialized, and HWND_BROADCAST
 * holds the broadcast handle value.
 */
using System;
using System.Runtime.InteropServices;

namespace BraviNo.CS.CyvaTor.Display
{
    internal class NativeMethods
    {
        [DllImport("user32", EntryPoint = "PostMessage")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32", EntryPoint = "RegisterWindowMessage")]
        public static extern int RegisterWindowMessage(string message);

        public static readonly int WM_SHOWME = RegisterWindowMessage("WM_SHOWME");
        public const int HWND_BROADCAST = 0xffff;
    }
}

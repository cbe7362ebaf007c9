/*
 * Declares the user32 call that reports when the last user input happened, and the struct it
 * fills.
 */
using System.Runtime.InteropServices;

namespace Evritra.Themes
{
    internal static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct LASTINPUTINFO
        {
            /// <summary>
            /// Must hold the struct's size before the call is made.
            /// </summary>
            public uint cbSize;
            // Tick count of the last input event.
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
    }
}

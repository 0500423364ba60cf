/*
 * Declares the user32 SendMessage entry point and the button constants for a native command link:
 * a window style that draws a button as one, and messages that set or read its note text and set
 * its shield icon.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace JaldaRel.CustomControls
{
    /// <summary>
    ///     The user32 messages and styles of the native command link button.
    /// </summary>
    internal static class Unmanaged
    {
        /// <summary>
        /// Each BCM value is an offset from this base, so BCM_SETNOTE is 0x1600 + 0x9 = 0x1609.
        /// </summary>
        private const int BCM_FIRST = 0x1600;

        internal const int BCM_SETNOTE = BCM_FIRST + 0x0009;
        internal const int BCM_GETNOTE = BCM_FIRST + 0x000A;
        internal const int BCM_GETNOTELENGTH = BCM_FIRST + 0x000B;
        internal const int BCM_SETSHIELD = BCM_FIRST + 0x000C;

        internal const int BS_COMMANDLINK = 0x0000000E;

        /// <summary>
        /// The overloads differ only in how lParam is marshalled; CharSet.Unicode sends strings as
        /// UTF-16.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, bool lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SendMessage(IntPtr hWnd, int msg, ref int wParam, StringBuilder lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);
    }
}

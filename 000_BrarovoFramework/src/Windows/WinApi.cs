/*
 * P/Invoke declarations for the user32 timer calls, message posting and dispatch, and
 * keyboard-state calls, plus the three window message codes they work with.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Brarovo.Framework.Windows
{
    /// <summary>
    /// The user32 messages and calls that the keyboard readers use.
    /// </summary>
    public static class WinApi
    {
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_CHAR = 0x0102;
        public const int WM_TIMER = 0x0113;

        /// <summary>
        /// When hWnd is not zero, the timer is identified by the nIDEvent passed here, and
        /// KillTimer takes that same value.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetTimer(IntPtr hWnd, IntPtr nIDEvent, uint uElapse, IntPtr lpTimerFunc);

        [DllImport("user32.dll")]
        public static extern bool KillTimer(IntPtr hWnd, IntPtr uIDEvent);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool TranslateMessage(ref MSG msg);

        [DllImport("user32.dll")]
        public static extern IntPtr DispatchMessage(ref MSG msg);

        /// <summary>
        /// GetKeyboardState and SetKeyboardState both work on a 256-byte array, one byte per
        /// virtual key.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] keyState);

        [DllImport("user32.dll")]
        public static extern bool SetKeyboardState(byte[] keyState);

        /// <summary>
        /// The result holds the virtual key in its low byte and the shift state in its high byte,
        /// or -1 when no key on the current layout types the character.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern short VkKeyScan(char ch);
    }
}

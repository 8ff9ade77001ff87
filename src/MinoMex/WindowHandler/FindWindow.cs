using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;

namespace VelvaZo.WindowHandler
{
    class FindWindow
    {
        /// <summary>
        /// Thin P/Invoke declarations for user32 and kernel32, plus two small helpers.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(Point point);

        [DllImport("user32.dll", SetLastError=true)]
        public static extern int GetClassName(
            IntPtr hWnd,
            StringBuilder lpClassName,
            int nMaxCount
        );

        [DllImport("user32.dll")]
        public static extern int GetWindowText(
            IntPtr hWnd,
            StringBuilder text,
            int nMaxCount
            );

        [DllImport("User32.dll", SetLastError=true)]
        public static extern IntPtr GetParent(IntPtr hWnd);

        /// <summary>
        /// Values match the Win32 GW_* constants and must not be renumbered.
        /// </summary>
        public enum GetWindow_Cmd : uint
        {
            GW_HWNDFIRST = 0,
            GW_HWNDLAST = 1,
            GW_HWNDNEXT = 2,
            GW_HWNDPREV = 3,
            GW_OWNER = 4,
            GW_CHILD = 5,
            GW_ENABLEDPOPUP = 6
        }

        [DllImport("user32.dll", SetLastError=true)]
        public static extern IntPtr GetWindow(IntPtr hWnd, GetWindow_Cmd uCmd);

        [DllImport("kernel32.dll")]
        public static extern int GetProcessId(IntPtr handle);

        /// <summary>
        /// This overload takes the class as IntPtr so that IntPtr.Zero can be passed to match any
        /// class.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, IntPtr className, IntPtr windowTitle);

        /// <summary>
        /// This overload matches children by class name. Windows compares class names
        /// case-insensitively.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, IntPtr windowTitle);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, StringBuilder lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hwnd, int wMsg, int wParam, long lParam); 

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Win32 message that asks a window to copy its text into a caller buffer.
        /// </summary>
        public const int WM_GETTEXT = 0x0D;
        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        public static extern Int32 SendMessageW([In]IntPtr hWnd, Int32 Msg, Int32 wParam, IntPtr lParam);

        public IntPtr GetWindow(Point point)
        {
            return WindowFromPoint(point);
        }

        /// <summary>
        /// Reads at most 100 characters including the terminator, so longer text is cut to 99
        /// characters. The buffer is (100 + 1) * 2 = 202 bytes of UTF-16.
        /// </summary>
        public static string GetText(IntPtr handle)
        {
            // Allocate correct string length first
            int length = 100;
            IntPtr ptrMsg = Marshal.AllocHGlobal((length + 1) * 2);
            // for character strings of size 2 bytes (else, calculate accordingly)
            SendMessageW(handle, WM_GETTEXT, length, ptrMsg);
            string msg = Marshal.PtrToStringUni(ptrMsg);
            // The unmanaged buffer is released only after its contents are copied into a managed
            // string.
            Marshal.FreeHGlobal(ptrMsg);

            return msg;
        }
    }
}

/*
 * Synthesises a keystroke in whichever window has keyboard focus. Win32 keybd_event presses the
 * chosen modifiers, presses and releases the key, then releases the modifiers in reverse order.
 */
using System;
using System.Runtime.InteropServices;

namespace VelvaZo
{
    public static class SendKeyEvents
    {
        private const byte VK_SHIFT = 0x10;
        private const byte VK_CONTROL = 0x11;
        private const byte VK_MENU = 0x12;
        private const uint KEYEVENTF_KEYUP = 0x2;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        // Presses and releases the key while the chosen modifiers are held down.
        public static void SimulateKeyStroke(char key, bool ctrl, bool shift, bool alt)
        {
            // Letter virtual-key codes equal the uppercase character codes, so 'c' gives 0x43, the
            // code for C.
            byte virtualKey = (byte)char.ToUpper(key);

            if (ctrl) keybd_event(VK_CONTROL, 0, 0, UIntPtr.Zero);
            if (shift) keybd_event(VK_SHIFT, 0, 0, UIntPtr.Zero);
            if (alt) keybd_event(VK_MENU, 0, 0, UIntPtr.Zero);
            keybd_event(virtualKey, 0, 0, UIntPtr.Zero);
            keybd_event(virtualKey, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            // Releasing in reverse order keeps each modifier held for the whole time the key is
            // down.
            if (alt) keybd_event(VK_MENU, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            if (shift) keybd_event(VK_SHIFT, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            if (ctrl) keybd_event(VK_CONTROL, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }
    }
}

/*
 * Remembers the windows that come to the front of the desktop, most recent first, and brings one
 * of them back to the front for the palette.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace CyleFen {
    static class Win {
        delegate void WinEventProc(IntPtr hook, uint evt, IntPtr hwnd, int idObject, int idChild, uint thread, uint time);

        const uint EventSystemForeground = 3;
        const uint WinEventOutOfContext = 0;
        const int SwRestore = 9;

        [DllImport("user32.dll")]
        static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr module, WinEventProc proc, uint process, uint thread, uint flags);
        [DllImport("user32.dll")]
        static extern bool UnhookWinEvent(IntPtr hook);
        [DllImport("user32.dll")]
        static extern bool IsWindow(IntPtr hwnd);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int count);
        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hwnd);
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hwnd, int command);
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hwnd);

        // Kept in a field: user32 holds only a pointer to it, so the collector must not free it.
        static WinEventProc proc;
        static IntPtr hook;
        static readonly List<IntPtr> recent = new List<IntPtr>();

        public static void WatchWindows() {
            proc = OnForeground;
            // Out of context, user32 calls back through this thread's message loop, so the list
            // is only ever touched on the UI thread.
            hook = SetWinEventHook(EventSystemForeground, EventSystemForeground, IntPtr.Zero, proc, 0, 0, WinEventOutOfContext);
        }

        public static void StopWatching() {
            UnhookWinEvent(hook);
        }

        static void OnForeground(IntPtr hook, uint evt, IntPtr hwnd, int idObject, int idChild, uint thread, uint time) {
            recent.Remove(hwnd);
            recent.Insert(0, hwnd);
        }

        // Closed windows are forgotten, since Windows may hand their handles to new ones; untitled
        // ones stay remembered but have nothing to show.
        public static List<KeyValuePair<IntPtr, string>> Windows() {
            recent.RemoveAll(h => !IsWindow(h));
            var windows = new List<KeyValuePair<IntPtr, string>>();
            var title = new StringBuilder(256);
            foreach (var h in recent)
                if (GetWindowText(h, title, title.Capacity) > 0) windows.Add(new KeyValuePair<IntPtr, string>(h, title.ToString()));
            return windows;
        }

        public static void Jump(IntPtr hwnd) {
            if (IsIconic(hwnd)) ShowWindow(hwnd, SwRestore);
            SetForegroundWindow(hwnd);
        }
    }
}

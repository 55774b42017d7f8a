/*
 * Main tells whether it is the first copy by a per-user named mutex, and hands a shared auto-reset
 * event to Palette so later copies can wake it.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace CyleFen {
    static class Program {
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The user's SID keeps both kernel object names separate for each user within the
            // session.
            string key = WindowsIdentity.GetCurrent().User.Value;
            bool first;
            using (var mutex = new Mutex(true, @"Local\CyleFen-" + key, out first))
            using (var show = new EventWaitHandle(false, EventResetMode.AutoReset, @"Local\CyleFenShow-" + key)) {
                // A later copy only sets the event and exits, so it never owns or releases the
                // mutex.
                if (!first) { show.Set(); return; }
                Win.WatchWindows();
                try {
                    using (var palette = new Palette(show)) {
                        palette.ShowPalette();
                        Application.Run(palette);
                    }
                } finally {
                    // Runs even if Application.Run throws, so watching started above always stops.
                    Win.StopWatching();
                }
                mutex.ReleaseMutex();
            }
        }
    }
}

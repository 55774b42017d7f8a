/*
 * Tests of Jumper.exe's palette and window watching, joined as Main joins them, on the desktop of
 * the user32 stand-in in stubs/.
 */
using CyleFen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Tests reach private fields by reflection and feed keys straight to the list's OnKeyDown, so the
/// handlers wired in the Palette constructor run as they would for a user.
/// </summary>
public class JumperTests {
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern IntPtr OpenTestWindow(string title);
    [DllImport("user32.dll")] static extern IntPtr GetForegroundWindow();
    [DllImport("user32.dll")] static extern bool ShowWindow(IntPtr hwnd, int command);
    [DllImport("user32.dll")] static extern bool IsIconic(IntPtr hwnd);

    /// <summary>
    /// A misspelled field name makes GetField return null, and the test then fails with a
    /// NullReferenceException.
    /// </summary>
    static T Field<T>(Palette palette, string name) {
        return (T)typeof(Palette).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(palette);
    }

    /// <summary>
    /// Calling the protected Control.OnKeyDown raises the list's KeyDown event, the same path a
    /// real key press takes.
    /// </summary>
    static void Press(Palette palette, Keys key) {
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Field<ListBox>(palette, "list"), new object[] { new KeyEventArgs(key) });
    }

    [Fact]
    public void PaletteListsWatchedWindowsNewestFirstAndJumps() {
        // The hook is installed before the windows open, so each window that comes to the front is
        // recorded; the finally block unhooks even when an assertion fails.
        Win.WatchWindows();
        try {
            IntPtr mail = OpenTestWindow("Mail");
            OpenTestWindow("Editor");
            // Minimized, so the jump must restore it first.
            ShowWindow(mail, 6);
            using (var palette = new Palette(new EventWaitHandle(false, EventResetMode.AutoReset))) {
                palette.ShowPalette();
                Assert.True(palette.Visible);
                var list = Field<ListBox>(palette, "list");
                // Editor came to the front last, so it heads the list; Mail stays listed while
                // minimized because its handle is still valid and titled.
                Assert.Equal(new[] { "Editor", "Mail" }, list.Items.Cast<KeyValuePair<IntPtr, string>>().Select(w => w.Value));
                // Index 1 selects Mail, so Enter must restore it and bring it forward before
                // hiding the palette.
                list.SelectedIndex = 1;
                Press(palette, Keys.Enter);
                Assert.Equal(mail, GetForegroundWindow());
                Assert.False(IsIconic(mail));
                Assert.False(palette.Visible);
            }
        } finally {
            Win.StopWatching();
        }
        // With the hook removed, a window opened now is never recorded.
        IntPtr late = OpenTestWindow("Late");
        Assert.DoesNotContain(Win.Windows(), w => w.Key == late);
    }

    [Fact]
    public void LaterCopyWakesHiddenPalette() {
        using (var show = new EventWaitHandle(false, EventResetMode.AutoReset))
        using (var palette = new Palette(show)) {
            palette.ShowPalette();
            Press(palette, Keys.Escape);
            Assert.False(palette.Visible);
            show.Set();
            // The wake-up goes through a pool thread and BeginInvoke, so messages are pumped for
            // at most 100 × 50 ms, five seconds, until the palette shows.
            for (int i = 0; i < 100 && !palette.Visible; i++) {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(palette.Visible);
        }
    }

    [Fact]
    public void QuitFromTrayEndsRun() {
        using (var palette = new Palette(new EventWaitHandle(false, EventResetMode.AutoReset)))
        using (var timer = new System.Windows.Forms.Timer { Interval = 200 }) {
            var quit = Field<NotifyIcon>(palette, "tray").ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Quit");
            int ticks = 0;
            // A second tick means Quit left Run going; closing then keeps the test from hanging.
            timer.Tick += (s, e) => { if (ticks++ == 0) quit.PerformClick(); else palette.Close(); };
            timer.Start();
            palette.ShowPalette();
            Application.Run(palette);
            // A single tick shows that Close from the Quit item ended Application.Run.
            Assert.Equal(1, ticks);
        }
    }
}

/*
 * The palette: a small topmost list of the windows that were in front, to jump back to one. A
 * later copy of JUMPER wakes it through the shared event, and its tray icon keeps JUMPER running
 * while it is hidden, until Quit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace CyleFen {
    class Palette : Form {
        readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, DisplayMember = "Value" };
        readonly NotifyIcon tray = new NotifyIcon { Icon = SystemIcons.Application, Text = "JUMPER", ContextMenuStrip = new ContextMenuStrip() };
        readonly RegisteredWaitHandle wait;

        public Palette(EventWaitHandle show) {
            FormBorderStyle = FormBorderStyle.None;
            TopMost = true;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(360, 240);
            Controls.Add(list);
            list.DoubleClick += (s, e) => Jump();
            list.KeyDown += (s, e) => {
                if (e.KeyCode == Keys.Enter) Jump();
                else if (e.KeyCode == Keys.Escape) Hide();
            };
            Deactivate += (s, e) => Hide();
            tray.ContextMenuStrip.Items.Add("Show", null, (s, e) => ShowPalette());
            // Closing ends Main's Application.Run; hiding alone leaves JUMPER in the tray.
            tray.ContextMenuStrip.Items.Add("Quit", null, (s, e) => Close());
            tray.Visible = true;
            // The handle must exist before a later copy can set the event, or BeginInvoke throws.
            CreateHandle();
            // The wait runs on a pool thread, so the palette is shown on the UI thread instead.
            wait = ThreadPool.RegisterWaitForSingleObject(show, (state, timedOut) => BeginInvoke((Action)ShowPalette), null, Timeout.Infinite, false);
        }

        public void ShowPalette() {
            list.Items.Clear();
            foreach (var w in Win.Windows())
                // On Windows the palette is itself a window that comes to the front.
                if (w.Key != Handle) list.Items.Add(w);
            if (list.Items.Count > 0) list.SelectedIndex = 0;
            Show();
            Activate();
        }

        void Jump() {
            if (list.SelectedItem == null) return;
            Win.Jump(((KeyValuePair<IntPtr, string>)list.SelectedItem).Key);
            Hide();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                wait.Unregister(null);
                tray.ContextMenuStrip.Dispose();
                tray.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

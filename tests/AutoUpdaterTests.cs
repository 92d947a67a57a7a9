using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Privovik.Pos {
    public class AutoUpdaterTests {
        /// <summary>
        /// Runs the check as Till does, with a feed of that text, and pumps the window's messages
        /// for up to two seconds. The tray icon comes back visible only if a notice was shown.
        /// </summary>
        static NotifyIcon Check(Scratch scratch, string feed) {
            File.WriteAllText(scratch.File("feed.json"), feed);
            string before = AutoUpdater.Feed; AutoUpdater.Feed = new Uri(scratch.File("feed.json")).AbsoluteUri;
            var tray = new NotifyIcon { Visible = false };
            try {
                using (var owner = new Form()) {
                    owner.CreateControl(); var handle = owner.Handle;
                    AutoUpdater.CheckInBackground(owner, tray, false);
                    for (var clock = Stopwatch.StartNew(); !tray.Visible && clock.ElapsedMilliseconds < 2000; ) Application.DoEvents();
                }
            } finally { AutoUpdater.Feed = before; }
            return tray;
        }

        [Fact]
        public void OnlyANewerVersionShowsTheNotice() {
            using (var scratch = new Scratch()) {
                using (var tray = Check(scratch, "{\"version\":\"1.0.3\",\"download\":\"https://example.invalid/get\"}")) {
                    Assert.True(tray.Visible);
                    Assert.Contains("1.0.3", tray.BalloonTipText);
                }
                using (var tray = Check(scratch, "{\"version\":\"1.0.2\",\"download\":\"https://example.invalid/get\"}")) Assert.False(tray.Visible);
                using (var tray = Check(scratch, "<html>not a feed</html>")) Assert.False(tray.Visible);
            }
        }
    }
}

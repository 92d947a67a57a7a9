using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace Privovik.Pos {
    /// <summary>
    /// Reads the update feed off the UI thread and, for a newer version, shows a tray notice whose
    /// click opens the feed's download page. Offline or a bad feed shows nothing.
    /// </summary>
    internal static class AutoUpdater {
        /// <summary>
        /// The feed's address, from the program's appSettings.
        /// </summary>
        internal static string Feed=ConfigurationManager.AppSettings["UpdateFeed"];
        internal static void CheckInBackground(Form owner,NotifyIcon tray,bool demo) {
            if(demo) return;
            ThreadPool.QueueUserWorkItem(delegate {
                try {
                    Dictionary<string,object> feed;
                    using(var web=new WebClient()) feed=new JavaScriptSerializer().Deserialize<Dictionary<string,object>>(web.DownloadString(Feed));
                    var latest=new Version(Convert.ToString(feed["version"]));
                    string download=Convert.ToString(feed["download"]);
                    if(latest<=new Version(Application.ProductVersion)) return;
                    owner.BeginInvoke((Action)delegate {
                        // One click handler for the life of the icon; Tag holds the page of the latest notice.
                        if(tray.Tag==null) tray.BalloonTipClicked+=delegate {
                            try { Process.Start(new ProcessStartInfo(Convert.ToString(tray.Tag)) {UseShellExecute=true}); }
                            catch(System.ComponentModel.Win32Exception) { MessageBox.Show(owner,"Open "+tray.Tag+" in your browser to download the update.","AldaRo"); }
                        };
                        tray.Tag=download; tray.Visible=true;
                        tray.BalloonTipTitle="AldaRo update"; tray.BalloonTipText="AldaRo "+latest+" is available. Click here to download it.";
                        tray.ShowBalloonTip(15000);
                    });
                } catch(Exception) { }
            });
        }
    }
}

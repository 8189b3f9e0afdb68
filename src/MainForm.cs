/*
 * Runs a hidden tray form that drives an external helper.exe through a chain of background
 * threads, and starts utun.exe beside it. After the form is shown, config-get runs first, then
 * app-upgrade, then either an MSI install or a Chromium check that may lead to a Chromium
 * download. Each step starts helper.exe with a command word and reads its standard output until it
 * ends or an empty line arrives. UI changes are sent back to the UI thread with Invoke. The fields
 * vpnStarted, canUpdate, installerPath and haveChromium carry results between these steps and the
 * tray menu handlers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace MELNORA
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Sent to the helper as the argument of app-upgrade, so with 28 the arguments are
        /// "app-upgrade 28".
        /// </summary>
        static private int BuildNumber = 28;

        /// <summary>
        /// Set true when vpn-start output contains "hideme: started", and false on a "hideme: end"
        /// line or after stopTun. The menu handler uses it to choose between start and stop, and
        /// the exit handler uses it to decide whether to stop.
        /// </summary>
        private bool vpnStarted;
        /// <summary>
        /// Set by a "same: false" line from app-upgrade. Once that output ends, true sends the flow
        /// to installMsi and skips the Chromium check entirely.
        /// </summary>
        private bool canUpdate;
        /// <summary>
        /// Filled from the "file:" line of app-upgrade; while it is null, installMsi does nothing
        /// even when canUpdate is true.
        /// </summary>
        private string installerPath = null;
        /// <summary>
        /// Gates both Chromium menu actions and the Chromium launch after the VPN starts. It stays
        /// false until chromiumHave or chromiumGet has run.
        /// </summary>
        private bool haveChromium = false;
        /// <summary>
        /// startTun refuses to run while this is greater than 1, and the VPN menu handler resets it
        /// to 0 before each start.
        /// </summary>
        private int vpnStartFailed = 0;

        public MainForm()
        {
            InitializeComponent();
            // Subscribed here so that a VPN still running when the application exits is stopped
            // through stopTun.
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            // These resource strings replace the menu texts that InitializeComponent applied from
            // the form's resources.
            vpnStatusToolStripMenuItem.Text = Properties.Resources.vpnStatusIdle;
            menuVpn.Text = Properties.Resources.vpnStart;
            menuChromiumProxy.Text = Properties.Resources.menuChromiumProxy;
            menuChromium.Text = Properties.Resources.menuChromium;
            menuMore.Text = Properties.Resources.menuMore;
            menuAndroid.Text = Properties.Resources.menuAndroid;
            menuGithub.Text = Properties.Resources.menuGithub;
            menuEmailToolStripMenuItem.Text = Properties.Resources.menuEmail;
            menuQuit.Text = Properties.Resources.quit;
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            // The form is only a progress window; it is shown again only while an upgrade or a
            // Chromium download reports progress, and the tray icon stays available.
            Hide();

            // update
            var updateThread = new Thread(() =>
            {
                this.configGet();
            });
            updateThread.Start();


            // Starts at the same time as the config thread and is neither waited for nor watched.
            forkUtun();
        }

        void forkUtun()
        {
            Process p = new Process();
            // With shell execute, utun.exe is resolved by the shell and its window is started
            // hidden.
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.FileName = "utun.exe";
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.Start();
        }

        private void quitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            // stopTun runs to completion inside the exit handler, reading the helper's output
            // before exit carries on.
            if (vpnStarted)
            {
                stopTun();
            }
        }

        /// <summary>
        /// Gets or creates a per-user id, passes it to helper config-get, then starts appUpgrade.
        /// Any exception is printed and ends the chain here, so no upgrade or Chromium check
        /// follows.
        /// </summary>
        private void configGet()
        {
            try
            {
                // GetValue returns the default, null here, both when the key is absent and when
                // the value is absent.
                Object regUUID = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\https://github.com/melnora", "uuid", null);

                // A new GUID is made on every call, but it is stored and used only when the
                // registry has none.
                var myUUID = Guid.NewGuid();
                if (regUUID == null)
                {
                    // On the first run regUUID holds a Guid; on later runs it holds the stored
                    // string. Both give the same text in the concatenation below.
                    regUUID = myUUID;
                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\https://github.com/melnora", "uuid", myUUID.ToString(), Microsoft.Win32.RegistryValueKind.String);
                }

                // For a stored id abc, this gives "melnora+windows-abc", and the argument becomes
                // config-get "melnora+windows-abc".
                string from = "melnora+windows-" + regUUID;

                // quick blocking call
                using (var p = new Process())
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.FileName = "helper.exe";
                    p.StartInfo.CreateNoWindow = true;
                    // Quotes are removed from the value so that it stays one quoted argument.
                    p.StartInfo.Arguments = "config-get \"" + from.Replace("\"", "") + "\"";
                    p.StartInfo.RedirectStandardOutput = true;
                    p.Start();

                    // The helper has to exit before its output is read. The output lines are then
                    // read and thrown away.
                    p.WaitForExit();
                    string line;
                    while ((line = p.StandardOutput.ReadLine()) != null && line.Length > 0)
                    {
                    }
                }

                // appUpgrade starts only after config-get has returned without an exception.
                var updateThread = new Thread(() =>
                {
                    this.appUpgrade();
                });
                updateThread.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Runs helper app-upgrade and handles each output line on the UI thread. "same: false"
        /// marks an update; "get: true" shows the progress window; "file:" gives the installer
        /// path; "progress:" moves the bar. When output ends, an update hides the form and runs
        /// installMsi; otherwise chromiumHave starts on a new thread.
        /// </summary>
        private void appUpgrade()
        {
            try
            {
                using (var p = new Process())
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.FileName = "helper.exe";
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.Arguments = "app-upgrade " + BuildNumber;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.Start();
                    string line;
                    while ((line = p.StandardOutput.ReadLine()) != null && line.Length > 0)
                    {
                        // Invoke blocks this reader thread until the UI thread has run the
                        // delegate. So the captured line variable cannot change before the
                        // delegate reads it.
                        this.Invoke((MethodInvoker)delegate ()
                        {
                            if (line.StartsWith("same: false"))
                            {
                                this.canUpdate = true;
                            }
                            else if (line.StartsWith("get: true"))
                            {
                                this.Show();
                                // Minimum keeps its default of 0, so progress values map onto 0 to
                                // 100.
                                progressBar.Maximum = 100;
                                labelPercent.Text = "";
                                label.Text = "Upgrade MELNORA";
                            }
                            else if (line.StartsWith("file:"))
                            {
                                var lineParts = line.Split(new Char[] { ' ' }, 2);
                                // All that follows the first space is the path, spaces included.
                                installerPath = lineParts[1];
                            }
                            else if (line.StartsWith("progress:"))
                            {
                                var lineParts = line.Split(new Char[] { ' ' });
                                // Progress is a fraction from 0 to 1, written with a dot in any
                                // locale. For example, "progress: 0.4567" gives a bar value of 45
                                // and the label "45.7%". A value over 1 makes the bar throw, and
                                // the exception ends this loop through the catch below.
                                var progress = Convert.ToDouble(lineParts[1], System.Globalization.CultureInfo.InvariantCulture);
                                // The cast truncates, so 0.999 gives 99 and only 1.0 gives 100.
                                progressBar.Value = (int)(progress * 100.0);
                                labelPercent.Text = (Math.Round(progress * 100.0, 1)) + "%";
                            }
                        });
                    }

                    // Read only after all output is consumed, so a "same: false" line anywhere in
                    // the output counts.
                    if (canUpdate)
                    {
                        this.Invoke((MethodInvoker)delegate ()
                        {
                            this.Hide();
                            // Runs on the UI thread; msiexec is started and not waited for.
                            this.installMsi();
                        });
                    }
                    else
                    {
                        var chromiumThread = new Thread(() =>
                        {
                            this.chromiumHave();
                        });
                        chromiumThread.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Asks helper chromium-have whether Chromium is present. The answer counts as yes unless a
        /// line starts with "have: false", so empty output means present. When absent, chromiumGet
        /// starts on a new thread.
        /// </summary>
        private void chromiumHave()
        {
            try
            {
                using (var p = new Process())
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.FileName = "helper.exe";
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.Arguments = "chromium-have";
                    p.StartInfo.RedirectStandardOutput = true;
                    p.Start();
                    // Set true here and cleared by a "have: false" line; this write comes from the
                    // worker thread, not through Invoke.
                    this.haveChromium = true;
                    string line;
                    while ((line = p.StandardOutput.ReadLine()) != null && line.Length > 0)
                    {
                        if (line.StartsWith("have: false"))
                        {
                            this.haveChromium = false;
                        }
                    }

                    if (!this.haveChromium)
                    {
                        var chromiumThread = new Thread(() =>
                        {
                            this.chromiumGet();
                        });
                        chromiumThread.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Downloads Chromium through helper chromium-get and shows progress in the form. When
        /// output ends, the form hides and haveChromium becomes true, whatever the helper printed.
        /// </summary>
        private void chromiumGet()
        {
            try
            {
                using (var p = new Process())
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.FileName = "helper.exe";
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.Arguments = "chromium-get";
                    p.StartInfo.RedirectStandardOutput = true;
                    p.Start();

                    this.Invoke((MethodInvoker)delegate ()
                    {
                        this.Show();
                        progressBar.Maximum = 100;
                        labelPercent.Text = "";
                        label.Text = "Download Chromium ...";
                    });
                    string line;
                    while ((line = p.StandardOutput.ReadLine()) != null && line.Length > 0)
                    {
                        this.Invoke((MethodInvoker)delegate ()
                        {
                            if (line.StartsWith("progress:"))
                            {
                                var lineParts = line.Split(new Char[] { ' ' });
                                // Same format as app-upgrade progress: "progress: 0.25" gives a
                                // bar value of 25 and the label "25%".
                                var progress = Convert.ToDouble(lineParts[1], System.Globalization.CultureInfo.InvariantCulture);
                                progressBar.Value = (int)(progress * 100.0);
                                labelPercent.Text = (Math.Round(progress * 100.0, 1)) + "%";
                            }
                        });
                    }
                    this.Invoke((MethodInvoker)delegate ()
                    {
                        this.Hide();
                        // Set on the UI thread, after which both Chromium menu items and the
                        // launch after VPN start can work.
                        this.haveChromium = true;
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void chromiumOpen()
        {
            try
            {
                // Without Chromium, the click does nothing and shows no message.
                if (this.haveChromium)
                {
                    using (var p = new Process())
                    {
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.FileName = "helper.exe";
                        p.StartInfo.CreateNoWindow = true;
                        p.StartInfo.Arguments = "chromium-open";
                        // The helper is started and not waited for, and any exception is ignored.
                        p.Start();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void chromiumOpenWithProxy()
        {
            try
            {
                // Same as chromiumOpen except for the helper command, and likewise silent when
                // Chromium is absent.
                if (this.haveChromium)
                {
                    using (var p = new Process())
                    {
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.FileName = "helper.exe";
                        p.StartInfo.CreateNoWindow = true;
                        p.StartInfo.Arguments = "chromium-open-with-proxy";
                        p.Start();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void notifyIcon_Click(object sender, EventArgs e)
        {
            try
            {
                switch (((MouseEventArgs)e).Button)
                {

                }
            }
            catch (Exception)
            {
            }

        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Requires both canUpdate and installerPath. It starts msiexec through the shell with
        /// arguments like /i "C:\tmp\a.msi", after removing quotes from the path.
        /// </summary>
        private void installMsi()
        {
            if (this.canUpdate)
            {
                if (installerPath != null)
                {
                    using (Process p = new Process())
                    {
                        p.StartInfo.UseShellExecute = true;
                        p.StartInfo.FileName = "msiexec.exe";
                        p.StartInfo.Arguments = "/i \"" + installerPath.Replace("\"", "") + "\"";
                        p.Start();
                    }
                }
            }
        }

        private void menuChromium_Click(object sender, EventArgs e)
        {
            this.chromiumOpen();
        }

        private void menuChromiumProxy_Click(object sender, EventArgs e)
        {
            this.chromiumOpenWithProxy();
        }

        private string intToFileSize(long value)
        {
            int kb = 1024;
            int mb = 1024 * 1024;
            int gb = 1024 * 1024 * 1024;
            if (value >= gb)
            {
                return Math.Round((double)value / gb, 1) + " GB";
            }
            else if (value >= mb)
            {
                return Math.Round((double)value / mb, 1) + " MB";
            }
            else if (value >= kb)
            {
                return Math.Round((double)value / kb, 0) + " KB";
            }
            return "0 KB";
        }

        /// <summary>
        /// Runs helper vpn-start and turns its output into VPN state on the UI thread. The thread
        /// stays in the read loop while the helper keeps output open, so a later "hideme: end" line
        /// can still reset the state.
        /// </summary>
        private void startTun()
        {
            // Worker threads cannot touch the tray icon directly, so the failure balloon goes
            // through Invoke.
            if (vpnStartFailed > 1)
            {
                this.Invoke((MethodInvoker)delegate ()
                {

                    notifyIcon.ShowBalloonTip(1000, "", Properties.Resources.vpnFailedToStart, ToolTipIcon.None);
                });
                return;
            }
            try
            {
                using (var p = new Process())
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.FileName = "helper.exe";
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.Arguments = "vpn-start";
                    p.Start();

                    string line;
                    while ((line = p.StandardOutput.ReadLine()) != null && line.Length > 0)
                    {
                        this.Invoke((MethodInvoker)delegate ()
                        {
                            // "started" is matched anywhere in the line, but "end" only at the
                            // start.
                            if (line.Contains("hideme: started"))
                            {
                                vpnStarted = true;
                                menuVpn.Text = Properties.Resources.vpnStop;
                                vpnStatusToolStripMenuItem.Text = Properties.Resources.vpnStatusConnected;
                                notifyIcon.ShowBalloonTip(1000, "", Properties.Resources.vpnDidStart, ToolTipIcon.None);
                                // Opens Chromium only if haveChromium is already true.
                                chromiumOpen();
                            }
                            else if (line.StartsWith("hideme: end"))
                            {
                                vpnStarted = false;
                                menuVpn.Text = Properties.Resources.vpnStart;
                                vpnStatusToolStripMenuItem.Text = Properties.Resources.vpnStatusIdle;
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Runs helper vpn-stop and reads its output to the end. It then resets the VPN state on
        /// the UI thread whatever the helper printed. An exception skips the reset.
        /// </summary>
        private void stopTun()
        {
            try
            {
                using (var p = new Process())
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.FileName = "helper.exe";
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.Arguments = "vpn-stop";
                    p.Start();
                    string line;
                    while ((line = p.StandardOutput.ReadLine()) != null && line.Length > 0)
                    {
                    }
                    this.Invoke((MethodInvoker)delegate ()
                    {
                        vpnStarted = false;
                        menuVpn.Text = Properties.Resources.vpnStart;
                        vpnStatusToolStripMenuItem.Text = Properties.Resources.vpnStatusIdle;
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void menuVpn_Click(object sender, EventArgs e)
        {
            // Both actions run on new threads because startTun and stopTun block while reading
            // helper output.
            if (!vpnStarted)
            {
                // Resetting here lets the guard in startTun pass for this start.
                vpnStartFailed = 0;
                var tunThread = new Thread(() =>
                {
                    this.startTun();
                });
                tunThread.Start();
            }
            else
            {
                var tunThread = new Thread(() =>
                {
                    this.stopTun();
                });
                tunThread.Start();
            }
        }

        private void emailHiMelnoraToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("mailto:"+"hi@melnora"+".example");
        }

        private void menuCheckin_Click(object sender, EventArgs e)
        {
            
        }

        private void menuEmailToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A mailto target goes to the shell, which opens the default mail client.
            System.Diagnostics.Process.Start("mailto:" + "hi@melnora" + ".example");
        }

        private void menuGithub_Click(object sender, EventArgs e)
        {
            // Opened by the shell in the default browser.
            System.Diagnostics.Process.Start("https://github.com/melnora/melnora");
        }

        private void menuAndroid_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://github.com/melnora/android-vpn");
        }

        private void alertHowToCheckin()
        {
            MessageBox.Show(Properties.Resources.alertCheckinText, Properties.Resources.alertCheckinTitle);
        }
    }
}

/*
 * Runs the real MainForm end to end. RunningForm prepares a fresh data folder and environment
 * variables, finds the stubs folder, and starts the form on its own STA thread. The tests then
 * click menu items and poll files and item texts until the expected state appears. Form members
 * are read and changed through Form.Invoke so the work runs on the form's thread. Environment
 * variables and the working folder are process-wide, which is why the assembly turns off test
 * parallelization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELNORA.Tests
{
    /// <summary>
    /// Runs the real MainForm as Program.Main does, on an STA thread under Application.Run, with
    /// stubs/ as the working folder and a fresh folder for the helper stand-in.
    /// </summary>
    public sealed class RunningForm : IDisposable
    {
        /// <summary>A folder with a space in its name.</summary>
        public readonly string Data = Path.Combine(Path.GetTempPath(), "melnora test-" + Guid.NewGuid());
        /// <summary>
        /// Assigned on the form thread inside Start; the test thread sees it as null until that
        /// thread has created the form.
        /// </summary>
        public MainForm Form;
        /// <summary>Each text that the label took while the form was visible.</summary>
        public readonly List<string> Shown = new List<string>();
        /// <summary>
        /// Runs Application.Run; Dispose and Ended use it to tell whether the message loop has
        /// already returned.
        /// </summary>
        private Thread thread;

        /// <summary>
        /// Sets process-wide state that must be in place before Start creates the form; a later
        /// instance overwrites these variables with its own folder.
        /// </summary>
        public RunningForm()
        {
            Directory.CreateDirectory(Path.Combine(Data, "updates"));
            Environment.SetEnvironmentVariable("MELNORA_DATA", Data);
            Environment.SetEnvironmentVariable("MELNORA_UPDATES", Path.Combine(Data, "updates"));
            Environment.SetEnvironmentVariable("MELNORA_PROXY", "http://localhost:3128");
            // The browser's download: a script that records its arguments in browser.log.
            Environment.SetEnvironmentVariable("MELNORA_CHROMIUM", Path.Combine(Data, "download"));
            // The script is written without execute permission; the first test makes its copy
            // executable with chmod before starting.
            File.WriteAllText(Path.Combine(Data, "download"), "#!/bin/sh\necho \"$*\" >> \"$(dirname \"$0\")/browser.log\"\n");
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binary's folder until an ancestor holds stubs. If none does,
            // GetDirectoryName eventually returns null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                // BaseDirectory ends in a slash, and GetDirectoryName of "a/b/" returns "a/b"
                // itself, so without TrimEnd the loop would never climb.
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            Environment.CurrentDirectory = Path.Combine(dir, "stubs");
        }

        public RunningForm Start()
        {
            thread = new Thread(() =>
            {
                // A locale that writes decimals with a comma.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                // Created on the STA thread so the form's handle belongs to that thread; every
                // later Invoke marshals calls there.
                Form = new MainForm();
                var label = Get<Label>("label");
                // Only texts set while the form is visible are recorded, so texts set before it
                // shows or after it hides never reach Shown.
                label.TextChanged += (s, e) => { if (Form.Visible) Shown.Add(label.Text); };
                Application.Run(Form);
            });
            // WinForms needs STA, and SetApartmentState must be called before Start or it throws.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Until calls this condition directly on the test thread until the handle exists, then
            // once through Invoke, which returns true.
            Until(() => Form != null && Form.IsHandleCreated);
            return this;
        }

        /// <summary>Polls the condition on the form's thread until it holds, or fails after 20 s.</summary>
        public void Until(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(20);
            // Before the handle exists, Invoke cannot be used, so the condition runs on the test
            // thread. Afterwards it runs on the form thread, which is also where Shown gets its
            // appends.
            while (!(Form != null && Form.IsHandleCreated ? (bool)Form.Invoke(condition) : condition()))
            {
                // A failed Assert.True throws and ends the test; the timeout is checked only after
                // a false result, so a condition that already holds never times out.
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits up to 20 s for Application.Run to return.</summary>
        public bool Ended()
        {
            // Join returns false if the thread is still running after 20 000 ms.
            return thread.Join(20000);
        }

        public string Read(string name)
        {
            var path = Path.Combine(Data, name);
            // Returning null for a missing file lets Until poll for a file to appear.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public T Get<T>(string field)
        {
            // Reads a private instance field by name. An unknown name makes GetField return null,
            // and the call then fails with NullReferenceException.
            return (T)typeof(MainForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
        }

        public string Text(string item)
        {
            return (string)Form.Invoke((Func<string>)(() => Get<ToolStripItem>(item).Text));
        }

        public void Click(string item)
        {
            Form.Invoke((MethodInvoker)(() => Get<ToolStripItem>(item).PerformClick()));
        }

        /// <summary>Waits until the start chain has downloaded the browser and hidden the form.</summary>
        public RunningForm WithBrowser()
        {
            Until(() => Shown.Contains("Download Chromium ...") && !Form.Visible);
            return this;
        }

        public void Dispose()
        {
            // Once Application.Run has returned, the handle is gone and Invoke would throw, so
            // Close is only sent to a running loop.
            if (thread.IsAlive)
            {
                Form.Invoke((MethodInvoker)(() => Form.Close()));
            }
        }
    }

    public class MainFormTests
    {
        [Fact]
        public void StartHidesFormFillsMenuAndSendsRegistryId()
        {
            using (var run = new RunningForm())
            {
                // The browser is there already, so nothing shows the form after it hides.
                File.Copy(Path.Combine(run.Data, "download"), Path.Combine(run.Data, "chromium"));
                // WaitForExit makes sure the copy is executable before Start.
                Process.Start("chmod", "+x \"" + Path.Combine(run.Data, "chromium") + "\"").WaitForExit();
                // The id file is the last sign of the start chain that this test waits for.
                run.Start().Until(() => run.Read("id") != null);
                Assert.False((bool)run.Form.Invoke((Func<bool>)(() => run.Form.Visible)));
                Assert.Equal("Status: Idle", run.Text("vpnStatusToolStripMenuItem"));
                Assert.Equal("Start VPN Tunnel", run.Text("menuVpn"));
                Assert.Equal("Start Browser with Proxy", run.Text("menuChromiumProxy"));
                Assert.Equal("Start Browser", run.Text("menuChromium"));
                Assert.Equal("More ..", run.Text("menuMore"));
                Assert.Equal("Quit MELNORA Proxy", run.Text("menuQuit"));
                var id = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\https://github.com/melnora", "uuid", null);
                // The file holds the registry uuid with the prefix and a trailing newline.
                Assert.Equal("melnora+windows-" + id + "\n", run.Read("id"));
            }
        }

        [Fact]
        public void NewerBuildIsDownloadedAndInstalled()
        {
            using (var run = new RunningForm())
            {
                // With "29" the test expects an install; with "28" it expects none.
                File.WriteAllText(Path.Combine(run.Data, "updates", "build"), "29");
                // Sixteen random bytes make the copy check below fail if any other file ends up in
                // the data folder.
                File.WriteAllBytes(Path.Combine(run.Data, "updates", "MELNORA.msi"), Guid.NewGuid().ToByteArray());
                run.Start().Until(() => run.Read("msiexec.log") != null);
                Assert.Contains("Upgrade MELNORA", run.Shown);
                Assert.Equal(100, (int)run.Form.Invoke((Func<int>)(() => run.Get<ProgressBar>("progressBar").Value)));
                // The quotes around the path are the command line's: msiexec gets the path as one argument.
                Assert.Equal("/i " + Path.Combine(run.Data, "MELNORA.msi") + "\n", run.Read("msiexec.log"));
                // Compares the installed file with the one offered in updates.
                Assert.Equal(run.Read("updates/MELNORA.msi"), run.Read("MELNORA.msi"));
            }
        }

        [Fact]
        public void SameBuildGoesOnToDownloadTheBrowser()
        {
            using (var run = new RunningForm())
            {
                File.WriteAllText(Path.Combine(run.Data, "updates", "build"), "28");
                run.Start().WithBrowser();
                // The browser file must be a byte-for-byte copy of the download script.
                Assert.Equal(run.Read("download"), run.Read("chromium"));
                Assert.Null(run.Read("msiexec.log"));
            }
        }

        [Fact]
        public void VpnStartsOpensBrowserAndStops()
        {
            using (var run = new RunningForm().Start().WithBrowser())
            {
                run.Click("menuVpn");
                run.Until(() => run.Text("vpnStatusToolStripMenuItem") == "Status: Connected" && run.Read("browser.log") != null);
                Assert.Equal("Stop VPN Tunnel", run.Text("menuVpn"));
                // The script echoes "$*", so a bare newline means the browser got no arguments.
                Assert.Equal("\n", run.Read("browser.log"));
                run.Click("menuVpn");
                run.Until(() => run.Text("vpnStatusToolStripMenuItem") == "Status: Idle");
                Assert.Equal("Start VPN Tunnel", run.Text("menuVpn"));
                // Stopping must remove the vpn marker folder.
                Assert.False(Directory.Exists(Path.Combine(run.Data, "vpn")));
            }
        }

        [Fact]
        public void VpnStartEndsAtOnceWhenTunnelIsAlreadyMarked()
        {
            using (var run = new RunningForm().Start())
            {
                // The marker exists before the click, so the start should end without connecting.
                Directory.CreateDirectory(Path.Combine(run.Data, "vpn"));
                // Blanked here so that the helper's "hideme: end" shows in the menu.
                run.Form.Invoke((MethodInvoker)(() => run.Get<ToolStripItem>("menuVpn").Text = ""));
                run.Click("menuVpn");
                run.Until(() => run.Text("menuVpn") == "Start VPN Tunnel");
                Assert.Equal("Status: Idle", run.Text("vpnStatusToolStripMenuItem"));
                // The field is read off the form thread, which is enough for a plain bool after
                // Until has returned.
                Assert.False(run.Get<bool>("vpnStarted"));
            }
        }

        [Fact]
        public void BrowserStartsWithAndWithoutProxy()
        {
            using (var run = new RunningForm().Start().WithBrowser())
            {
                run.Click("menuChromium");
                run.Until(() => run.Read("browser.log") == "\n");
                run.Click("menuChromiumProxy");
                // The second launch appends a line with the MELNORA_PROXY value as the proxy
                // argument.
                run.Until(() => run.Read("browser.log") == "\n--proxy-server=http://localhost:3128\n");
            }
        }

        [Fact]
        public void QuitStopsTheVpnFirst()
        {
            using (var run = new RunningForm().Start())
            {
                run.Click("menuVpn");
                run.Until(() => run.Text("vpnStatusToolStripMenuItem") == "Status: Connected");
                run.Click("menuQuit");
                // Ended checks that Quit ends Application.Run within 20 s; Dispose then skips
                // Close because the thread has finished.
                Assert.True(run.Ended());
                // The marker being gone shows that the VPN was stopped before the process quit.
                Assert.False(Directory.Exists(Path.Combine(run.Data, "vpn")));
            }
        }
    }
}

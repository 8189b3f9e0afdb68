using System;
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
        public readonly string Data = Path.Combine(Path.GetTempPath(), "melnora-test-" + Guid.NewGuid());
        public MainForm Form;

        public RunningForm()
        {
            Directory.CreateDirectory(Data);
            Environment.SetEnvironmentVariable("MELNORA_DATA", Data);
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            Environment.CurrentDirectory = Path.Combine(dir, "stubs");
        }

        public RunningForm Start()
        {
            var thread = new Thread(() =>
            {
                Form = new MainForm();
                Application.Run(Form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Until(() => Form != null && Form.IsHandleCreated);
            return this;
        }

        /// <summary>Polls the condition on the form's thread until it holds, or fails after 20 s.</summary>
        public void Until(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(20);
            while (!(Form != null && Form.IsHandleCreated ? (bool)Form.Invoke(condition) : condition()))
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        public T Get<T>(string field)
        {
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

        public void Dispose()
        {
            if (Form != null && !Form.IsDisposed)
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
            using (var run = new RunningForm().Start())
            {
                run.Until(() => File.Exists(Path.Combine(run.Data, "id")));
                Assert.False((bool)run.Form.Invoke((Func<bool>)(() => run.Form.Visible)));
                Assert.Equal("Status: Idle", run.Text("vpnStatusToolStripMenuItem"));
                Assert.Equal("Start VPN Tunnel", run.Text("menuVpn"));
                Assert.Equal("Start Browser with Proxy", run.Text("menuChromiumProxy"));
                Assert.Equal("Start Browser", run.Text("menuChromium"));
                Assert.Equal("More ..", run.Text("menuMore"));
                Assert.Equal("Quit MELNORA Proxy", run.Text("menuQuit"));
                var id = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\https://github.com/melnora", "uuid", null);
                Assert.Equal("melnora+windows-" + id, File.ReadAllText(Path.Combine(run.Data, "id")).Trim());
            }
        }
    }
}

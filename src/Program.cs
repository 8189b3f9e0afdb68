/*
 * Allows only one running instance per mutex name, running the tray form only in the process that
 * gets the named mutex.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace MELNORA
{
    static class Program
    {
        private static Mutex mutex = new Mutex(true, "{694C3DF2-C33E-42F5-8E7D-A430007F8B0B}");
        [STAThread]
        static void Main()
        {
            // Returns at once, and false when another process already holds the mutex, so a second
            // launch exits without showing anything.
            if (mutex.WaitOne(TimeSpan.Zero, true))
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
                mutex.ReleaseMutex();
            }
        }

    }
}

/*
 * Starts the Windows Forms main window unless another process already holds the named mutex, in
 * which case it shows an error and exits.
 */
using System;
using System.Windows.Forms;

namespace syncutil
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            var compatibilityHelper = new CompatibilityHelper();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // instanceCreated is false when a mutex with this name already exists, which marks
            // another running copy.
            var mutex = new System.Threading.Mutex(true, "syncutil", out bool instanceCreated);
            if (!instanceCreated)
            { 
                MessageBox.Show(OpatchRes.STR_PATCH_INSTANCE_RUNNING, OpatchRes.STR_MAINFORM_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                Application.Run(new MainForm());
            }
            // Keeps the mutex reachable until Run returns, so it is not collected while the window
            // is open.
            GC.KeepAlive(mutex);
        }
    }
}

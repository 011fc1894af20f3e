using System;
using System.Windows.Forms;

namespace sellalin
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // This must run before any window is created. After that it throws.
            Application.SetCompatibleTextRenderingDefault(false);
            // "sellalin.exe /dbpwd" opens only the DB credentials window.
            Application.Run(new frmConsole { bDBPwd = Array.IndexOf(args, "/dbpwd") >= 0 });
        }
    }
}

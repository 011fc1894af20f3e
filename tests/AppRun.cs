using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

// The wrapper's state is static and the windows share one display: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace sellalin.Tests
{
    /// <summary>
    /// Starts sellalin.exe as its users do, in an AppDomain of its own whose folder is a copy of
    /// the build output with its own sellalin.exe.config, and works its windows from the test.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        public readonly string sDir;
        private AppDomain oDomain;
        private Driver oDriver;

        public AppRun(string sBrokAddr, params string[] saSettings)
        {
            string sBin = AppDomain.CurrentDomain.BaseDirectory;
            sDir = Path.Combine(Path.GetTempPath(), "sellalin_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(sDir, "Files"));
            foreach (string sFile in Directory.GetFiles(sBin).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config"))) {
                File.Copy(sFile, Path.Combine(sDir, Path.GetFileName(sFile)));
            }
            SetSetting("MML_LOC_BROK_ADDR", sBrokAddr);
            for (int i = 0; i + 1 < saSettings.Length; i += 2) {
                SetSetting(saSettings[i], saSettings[i + 1]);
            }
        }

        public string ConfigFile
        {
            get { return Path.Combine(sDir, "sellalin.exe.config"); }
        }

        public void SetSetting(string sKey, string sValue)
        {
            XmlDocument oDoc = new XmlDocument();
            oDoc.Load(ConfigFile);
            ((XmlElement)oDoc.SelectSingleNode("//add[@key='" + sKey + "']")).SetAttribute("value", sValue);
            oDoc.Save(ConfigFile);
        }

        public string GetSetting(string sKey)
        {
            XmlDocument oDoc = new XmlDocument();
            oDoc.Load(ConfigFile);
            XmlElement oAdd = (XmlElement)oDoc.SelectSingleNode("//add[@key='" + sKey + "']");
            return oAdd == null ? null : oAdd.GetAttribute("value");
        }

        /// <summary>
        /// Runs Program.Main with the arguments, as "sellalin.exe args" would.
        /// </summary>
        public Driver Start(params string[] saArgs)
        {
            if (oDomain != null) {
                Dispose();
                // The log file is named by the start's second: a new start gets a file of its own.
                Thread.Sleep(1000);
            }
            AppDomainSetup oSetup = new AppDomainSetup();
            oSetup.ApplicationBase = sDir + Path.DirectorySeparatorChar;
            oSetup.ConfigurationFile = ConfigFile;
            oDomain = AppDomain.CreateDomain("sellalin_" + Path.GetFileName(sDir), null, oSetup);
            oDriver = (Driver)oDomain.CreateInstanceAndUnwrap(typeof(Driver).Assembly.FullName, typeof(Driver).FullName);
            oDriver.Start(Path.Combine(sDir, "sellalin.exe"), saArgs);
            return oDriver;
        }

        public void Dispose()
        {
            if (oDriver != null && !oDriver.Ended(0)) {
                try { oDriver.CloseMain(); } catch { }
                if (!oDriver.Ended(20000)) {
                    // A program that does not end (a failed test) is left running: unloading its
                    // domain would wait for it.
                    oDomain = null;
                }
            }
            if (oDomain != null) {
                try { AppDomain.Unload(oDomain); } catch { }
                oDomain = null;
            }
        }
    }

    /// <summary>
    /// Lives in the program's AppDomain: starts it and works its forms on the UI thread.
    /// </summary>
    public class Driver : MarshalByRefObject
    {
        private Thread oUI;
        public string sError = "";

        public void Start(string sExe, string[] saArgs)
        {
            oUI = new Thread(() => { try { AppDomain.CurrentDomain.ExecuteAssembly(sExe, saArgs); } catch (Exception ex) { sError = ex.ToString(); } });
            oUI.SetApartmentState(ApartmentState.STA);
            oUI.IsBackground = true;
            oUI.Start();
        }

        public bool Ended(int iMs)
        {
            return oUI.Join(iMs);
        }

        private static Form Find(string sForm)
        {
            try {
                return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == sForm || f.GetType().Name == sForm);
            } catch (InvalidOperationException) {
                return null;
            }
        }

        /// <summary>
        /// Waits until the form is open and runs the action on its thread.
        /// </summary>
        private T OnForm<T>(string sForm, Func<Form, T> fnAction)
        {
            for (int i = 0; i < 300; i++) {
                Form oForm = Find(sForm);
                if (oForm != null && oForm.IsHandleCreated) {
                    return (T)oForm.Invoke(fnAction, oForm);
                }
                Thread.Sleep(50);
            }
            throw new Exception("Form not shown: " + sForm);
        }

        private static Control Ctl(Form oForm, string sControl)
        {
            return oForm.Controls.Find(sControl, true)[0];
        }

        public void SetText(string sForm, string sControl, string sText)
        {
            OnForm(sForm, f => Ctl(f, sControl).Text = sText);
        }

        public string GetText(string sForm, string sControl)
        {
            return OnForm(sForm, f => Ctl(f, sControl).Text);
        }

        public void Check(string sForm, string sControl)
        {
            OnForm(sForm, f => ((CheckBox)Ctl(f, sControl)).Checked = true);
        }

        /// <summary>
        /// Posts the click, since a click can open a modal window.
        /// </summary>
        public void Click(string sForm, string sControl)
        {
            OnForm(sForm, f => f.BeginInvoke((MethodInvoker)((Button)Ctl(f, sControl)).PerformClick));
        }

        public void ClickMenu(string sForm, string sItem)
        {
            OnForm(sForm, f => { ((ToolStripMenuItem)f.GetType().GetField(sItem, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)).PerformClick(); return 0; });
        }

        /// <summary>
        /// Hides the console as its minimise handler does (a window is not minimised under Xvfb
        /// without a window manager).
        /// </summary>
        public void Hide()
        {
            OnForm("frmConsole", f => { f.Hide(); return 0; });
        }

        /// <summary>
        /// Reports the FIXC link opened, as the wrapper does after a reconnect, the given number
        /// of times at once on the UI thread.
        /// </summary>
        public void ReportFIXCOpened(int iTimes)
        {
            OnForm("frmConsole", f => { for (int i = 0; i < iTimes; i++) OmneWrapDotNet.Wrapper.CnnStatusCB(EngFIXC.sAdmSock, OmneWrapDotNet.WrpCnnState.OPENED, "OPENED"); return 0; });
        }

        public bool LoginSuccess()
        {
            return CGeneral.bLoginSuccess;
        }

        public bool IsOpen(string sForm)
        {
            Form oForm = Find(sForm);
            return oForm != null && oForm.Visible;
        }

        /// <summary>
        /// Answers the message box that is shown, and returns its text.
        /// </summary>
        public string CloseMessageBox()
        {
            return OnForm("MessageBoxForm", f => { string s = f.Text; f.Close(); return s; });
        }

        public void CloseMain()
        {
            OnForm("frmConsole", f => f.BeginInvoke((MethodInvoker)f.Close));
        }

        public string Log()
        {
            try {
                return string.Join(Environment.NewLine, ReadShared(CGeneral.sLogFileName)) + Environment.NewLine;
            } catch (Exception) {
                return "";
            }
        }

        /// <summary>
        /// Reads a file that the program may hold open for writing.
        /// </summary>
        public string[] ReadShared(string sFile)
        {
            using (StreamReader sr = new StreamReader(new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {
                return sr.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// Waits until the log holds the text.
        /// </summary>
        public string WaitLog(string sText, int iMs = 15000)
        {
            for (int i = 0; i < iMs / 50; i++) {
                string sLog = Log();
                if (sLog.Contains(sText)) {
                    return sLog;
                }
                Thread.Sleep(50);
            }
            throw new Exception("Not logged: " + sText + Environment.NewLine + Log() + sError);
        }
    }
}

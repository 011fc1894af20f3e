/*
 * Runs the program's main console window. It starts the application step by step, shows each
 * status line in a coloured log box with a copy in a log file, and shuts everything down in a
 * fixed order. When the window is first shown, it reads settings, opens the log and output files,
 * starts the wrapper and three engines, and then shows a modal login dialog. After a good login it
 * places subscriptions and sends a reconciliation request, and the reply to that request marks the
 * window ready. Callbacks from the wrapper, the engines, the sub-windows and the request may
 * arrive on other threads, so they are moved onto the UI thread before they touch controls. Paths,
 * settings and login flags live in static members of CGeneral, which these steps fill and then
 * read in turn.
 */
using System;
using Configuration = System.Configuration.ConfigurationManager;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using OmneWrapDotNet;

namespace sellalin
{
    public partial class frmConsole : Form
    {
        #region Private Variables...

        // Colours for RTB output...
        private Color clrInfo;
        /// <summary>
        /// The three colours stay Color.Empty until frmConsole_Shown assigns them, just before the
        /// first coloured log line is written.
        /// </summary>
        private Color clrOutput;
        private Color clrError;

        // Logging...
        private string sLogMsg;

        /// <summary>
        /// Holds the callback object of the most recent recon request. The callback handler
        /// compares against it, so that a reply to an older request does not clear a newer one.
        /// </summary>
        private TrdReconAdptrNcxFoCB oRqTrdReconAdptrNcxFoCB;

        #region "Sub-windows"...

        // DB password operations (started as "sellalin.exe /dbpwd")...
        private frmDBPwd oFrmDBPwd;
        /// <summary>
        /// Read only in frmConsole_Shown, to choose the DB password path instead of the normal
        /// startup. Nothing in this file sets it, so a caller has to set it before the form is
        /// shown.
        /// </summary>
        internal bool bDBPwd;

        // Login window...
        private frmLogin oFrmLogin;

        #endregion
        #endregion

        #region Delegates...

        //Syncronization of RTB updates for multi-thread access...
        private delegate void dgtLogToRTB(string sMsg, Color oColor);

        // Syncronization of RTB updates for multi-thread access (when done from external sources)...
        private delegate void dgtClearRTB();

        // Update from status callbacks (shows only errors on RTB)...
        private delegate void dgt_Wrapper_CnnStatCB(string sAdminSocket, WrpCnnState oWrpCnnState, string sDDCnnState);
        /// <summary>
        /// These delegate types exist so that Control.Invoke can re-run the matching handler on the
        /// UI thread with the same arguments packed into an object array.
        /// </summary>
        private delegate void dgt_Wrapper_StatusCB(string sStatusType, string sStatusMsg);

        // Handle DB password status update...
        private delegate void dgtFrmDBPwd_StatusEvent(string[] saEvtMsg);
        /// <summary>
        /// Takes no arguments, because closing the DB window needs only this form's own fields.
        /// </summary>
        private delegate void dgtFrmDBPwd_CloseWindow();

        // Login output from login form...
        private delegate void dgtFrmLogin_StatusEvent(string sEvtType, string sEvtMsg);

        // Login output from login form...
        private delegate void dgtFrmLogin_CloseWindow();

        // Get general status events...
        private delegate void dgt_CGeneral_StatusEvent(string sEvtType, string sEvtMsg);

        /// <summary>
        /// Carries the callback object itself, so that the handler knows which request instance
        /// raised the event.
        /// </summary>
        delegate void dgt_oRqTrdReconAdptrNcxFoCB_CBEvent(TrdReconAdptrNcxFoCB oCB, string sStatusType, string sStatusMsg);

        #endregion

        #region Public Events...

        /// <summary>
        /// Subscribers receive the event type plus a message that FireStatusEvent prefixes with
        /// this form's class name.
        /// </summary>
        internal delegate void StatusHandler(string sEvtType, string sEvtMsg);
        /// <summary>
        /// Starting with an empty delegate means that raising the event with no subscribers calls a
        /// no-op instead of throwing on null.
        /// </summary>
        internal event StatusHandler StatusEvent = delegate { };

        #endregion

        #region Constructors...

        /// <summary>
        /// All startup work runs from Shown rather than Load (Load is empty), so the window is
        /// already visible while startup lines are logged to it.
        /// </summary>
        public frmConsole()
        {
            // Designer controls must exist before anything touches them, so this call must come
            // first.
            InitializeComponent();
            // The Shown subscription is made here rather than in AddHandlers, because AddHandlers
            // itself is called from the Shown handler.
            this.Shown += frmConsole_Shown;
        }

        #endregion

        #region Private Methods and Functions...

        #region Framework Related...
        /// <summary>
        /// Subscribes this form to menus, form events, the engines and CGeneral. Calling it twice
        /// would subscribe the events twice and log every message twice.
        /// </summary>
        private void AddHandlers()
        {
            // The tray context menu items get their handlers here, not in the designer code.
            mnuCntxtRestore.Click += mnuCntxtRestore_Click;
            mnuCntxtClose.Click += mnuCntxtClose_Click;
            // The wrapper callbacks are single assignments, not event subscriptions, so each call
            // replaces any earlier target instead of adding one.
            Wrapper.CnnStatusCB = Wrapper_CnnStatCB;
            Wrapper.WrapperStatusCB = Wrapper_StatusCB;
            EngREQ.StatusEvent += EngREQ_StatusEvent;
            EngORD.StatusEvent += EngORD_StatusEvent;
            // The EngFIXC engine shares the EngORD handler, because both handlers log in the same
            // way.
            EngFIXC.StatusEvent += EngORD_StatusEvent;
            this.FormClosing += frmConsole_FormClosing;
            this.Resize += frmConsole_Resize;
            CGeneral.StatusEvent += CGeneral_StatusEvent;
        }

        /// <summary>
        /// Reverses AddHandlers one item at a time. Events are removed with -= and the wrapper
        /// callbacks are set to null.
        /// </summary>
        private void RemHandlers()
        {
            mnuCntxtRestore.Click -= mnuCntxtRestore_Click;
            mnuCntxtClose.Click -= mnuCntxtClose_Click;
            EngREQ.StatusEvent -= EngREQ_StatusEvent;
            EngORD.StatusEvent -= EngORD_StatusEvent;
            EngFIXC.StatusEvent -= EngORD_StatusEvent;
            // Setting these to null stops further wrapper callbacks from reaching a form that is
            // closing.
            Wrapper.CnnStatusCB = null;
            Wrapper.WrapperStatusCB = null;
            this.FormClosing -= frmConsole_FormClosing;
            this.Resize -= frmConsole_Resize;
            CGeneral.StatusEvent -= CGeneral_StatusEvent;
        }

        /// <summary>
        /// Raises StatusEvent with the class name as prefix, so "Window shown." becomes
        /// "[frmConsole]: Window shown."
        /// </summary>
        private void FireStatusEvent(string sEvtType, string sEvtMsg)
        {
            // Any exception thrown by a subscriber is swallowed, so a broken listener cannot stop
            // startup or shutdown.
            try
            {
                StatusEvent(sEvtType, "[" + this.GetType().Name + "]: " + sEvtMsg);
            }
            catch { }
        }
        #endregion

        #region General...

        /// <summary>
        /// Appends one timestamped line in the given colour. It can be called from any thread, and
        /// it is the shared output path for almost every handler in this form.
        /// </summary>
        private void LogToRTB(string sMsg, Color oColor)
        {
            // Invoke blocks the calling thread until the UI thread has run the recursive call.
            // That call then finds InvokeRequired false and writes the line.
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate { this.LogToRTB(sMsg, oColor); });
                return;
            }

            txtStatusLogs.Focus();
            // Putting a zero-length selection at the end and setting its colour makes the appended
            // text take that colour, without recolouring earlier lines.
            txtStatusLogs.SelectionStart = txtStatusLogs.TextLength;
            txtStatusLogs.SelectionLength = 0;
            txtStatusLogs.SelectionColor = oColor;
            // The prefix uses a year-month-day, hour-minute-second, milliseconds layout, each part
            // separated by a dot, inside square brackets.
            txtStatusLogs.AppendText("[" + DateTime.Now.ToString("yyyyMMdd.HHmmss.fff") + "]: " + sMsg + Environment.NewLine);
        }

        /// <summary>
        /// Empties the log box, moving onto the UI thread first when called from another thread.
        /// </summary>
        private void ClearRTB()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate { this.ClearRTB(); });
                return;
            }

            txtStatusLogs.Clear();
        }

        /// <summary>
        /// Records the start time that SetupLogFile later uses in the log file name, so it must run
        /// before SetupLogFile.
        /// </summary>
        private void InitInstance()
        {
            // The 14-digit yyyyMMddHHmmss stamp changes once a second, so two starts within the
            // same second produce the same log file name.
            CGeneral.sStartTime = DateTime.Now.ToString("yyyyMMddHHmmss");
            sLogMsg = "Started: " + CGeneral.sStartTime;
            LogToRTB(sLogMsg, clrInfo);

            // The title joins product name and version from the assembly attributes, so the window
            // and tray tooltip show the running build.
            string sAppTitle = Application.ProductName + " (" + Application.ProductVersion + ") ";

            this.Text = sAppTitle;
            oNotifyIcon1.Text = sAppTitle;
            this.Refresh();
        }

        /// <summary>
        /// Fixes the folders that later steps use. The Files folder must already exist, while its
        /// Output subfolder is created if it is missing.
        /// </summary>
        private void InitPaths()
        {
            CGeneral.sExePath = AppDomain.CurrentDomain.BaseDirectory;
            CGeneral.sFilesPath = CGeneral.sExePath + "Files\\";
            if (!Directory.Exists(CGeneral.sFilesPath))
            {
                // A missing Files folder stops startup. The exception reaches the catch in
                // frmConsole_Shown, which shows it and closes the form.
                throw new Exception("Folder not found: " + CGeneral.sFilesPath);
            }
            CGeneral.sOutputPath = CGeneral.sFilesPath + "Output\\";
            if (!Directory.Exists(CGeneral.sOutputPath))
            {
                try
                {
                    // Any failure to create the folder is replaced by a message naming the path,
                    // and the original reason is discarded.
                    Directory.CreateDirectory(CGeneral.sOutputPath);
                }
                catch
                {
                    throw new Exception("Could not create folder: " + CGeneral.sOutputPath);
                }
            }
        }

        /// <summary>
        /// Opens the log file under Files\Logs and writes its header line. It depends on InitPaths
        /// for the folder and on InitInstance for the time stamp in the name.
        /// </summary>
        private void SetupLogFile()
        {
            try
            {
                LogToRTB("Creating log file...", clrInfo);
                string sLogPath = CGeneral.sFilesPath + "Logs\\";
                if (!Directory.Exists(sLogPath))
                {
                    Directory.CreateDirectory(sLogPath);
                }
                // The name is the start stamp followed by the fixed suffix _sellalin__Log.txt.
                CGeneral.sLogFileName = sLogPath + CGeneral.sStartTime + "_sellalin__Log.txt";

                // FileShare.Read allows other programs to read the log while it is being written.
                // OpenOrCreate does not truncate an existing file, and writing starts at its
                // beginning.
                CGeneral.fsLog = new FileStream(CGeneral.sLogFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
                CGeneral.swLog = new StreamWriter(CGeneral.fsLog);
                CGeneral.LogToFile("Log file ready (" + Application.ProductName + " " + Application.ProductVersion + ")." + CGeneral.sLogNewLine +  "Started: " + CGeneral.sStartTime);
                LogToRTB("Log file ready: " + CGeneral.sLogFileName, clrOutput);
                this.Refresh();
            }
            catch (Exception excp)
            {
                // Only the message is kept, with the method name in front, so the startup error
                // names this step.
                throw new Exception("[SetupLogFile]: " + excp.Message);
            }
        }

        #region Load Configuration Variables...

        /// <summary>
        /// Copies each application server setting into CGeneral and gathers the values into one log
        /// block. A missing key becomes an empty string, not null.
        /// </summary>
        private void LoadConfigAppServer()
        {
            StringBuilder sbLogMsg;
            sbLogMsg = new StringBuilder();
            sbLogMsg.Append("Application Server Settings: " + CGeneral.sLogNewLine);
            // The pattern (value ?? "").Trim() is used for every key in this file, so code that
            // reads these settings later only ever meets trimmed, non-null strings.
            CGeneral.sMmlLocBrokAddr = (Configuration.AppSettings["MML_LOC_BROK_ADDR"] ?? "").Trim();
            sbLogMsg.Append("MML_LOC_BROK_ADDR: " + CGeneral.sMmlLocBrokAddr + CGeneral.sLogNewLine);
            CGeneral.sMmlLicSrvrAddr = (Configuration.AppSettings["MML_LIC_SRVR_ADDR"] ?? "").Trim();
            sbLogMsg.Append("MML_LIC_SRVR_ADDR: " + CGeneral.sMmlLicSrvrAddr + CGeneral.sLogNewLine);
            CGeneral.sMmlDmnSrvrAddr = (Configuration.AppSettings["MML_DMN_SRVR_ADDR"] ?? "").Trim();
            sbLogMsg.Append("MML_DMN_SRVR_ADDR: " + CGeneral.sMmlDmnSrvrAddr + CGeneral.sLogNewLine);
            CGeneral.sMmlLoggerAddr = (Configuration.AppSettings["MML_LOGGER_ADDR"] ?? "").Trim();
            sbLogMsg.Append("MML_LOGGER_ADDR: " + CGeneral.sMmlLoggerAddr + CGeneral.sLogNewLine);
            CGeneral.sMmlDomainName = (Configuration.AppSettings["MML_DOMAIN_NAME"] ?? "").Trim();
            sbLogMsg.Append("MML_DOMAIN_NAME: " + CGeneral.sMmlDomainName + CGeneral.sLogNewLine);
            CGeneral.sMmlLogType = (Configuration.AppSettings["MML_LOG_TYPE"] ?? "").Trim();
            sbLogMsg.Append("MML_LOG_TYPE: " + CGeneral.sMmlLogType + CGeneral.sLogNewLine);
            CGeneral.sMmlUser = (Configuration.AppSettings["USER"] ?? "").Trim();
            sbLogMsg.Append("USER: " + CGeneral.sMmlUser + CGeneral.sLogNewLine);
            CGeneral.sMmlLoggerFile = (Configuration.AppSettings["MML_LOGGER_FILE"] ?? "").Trim();
            sbLogMsg.Append("MML_LOGGER_FILE: " + CGeneral.sMmlLoggerFile + CGeneral.sLogNewLine);
            CGeneral.sMmlFilesDir = (Configuration.AppSettings["MML_FILES_DIR"] ?? "").Trim();
            sbLogMsg.Append("MML_FILES_DIR: " + CGeneral.sMmlFilesDir + CGeneral.sLogNewLine);
            CGeneral.sMmlSslCertName = (Configuration.AppSettings["MML_SSL_CERT_NAME"] ?? "").Trim();
            sbLogMsg.Append("MML_SSL_CERT_NAME: " + CGeneral.sMmlSslCertName + CGeneral.sLogNewLine);
            CGeneral.sMmlSslClntAuthFile = (Configuration.AppSettings["MML_SSL_CLNT_AUTH_FILE"] ?? "").Trim();
            sbLogMsg.Append("MML_SSL_CLNT_AUTH_FILE: " + CGeneral.sMmlSslClntAuthFile + CGeneral.sLogNewLine);
            CGeneral.sMmlSslClntCertFile = (Configuration.AppSettings["MML_SSL_CLNT_CERT_FILE"] ?? "").Trim();
            sbLogMsg.Append("MML_SSL_CLNT_CERT_FILE: " + CGeneral.sMmlSslClntCertFile + CGeneral.sLogNewLine);
            CGeneral.sMmlSslClntKeyFile = (Configuration.AppSettings["MML_SSL_CLNT_KEY_FILE"] ?? "").Trim();
            sbLogMsg.Append("MML_SSL_CLNT_KEY_FILE: " + CGeneral.sMmlSslClntKeyFile + CGeneral.sLogNewLine);
            sbLogMsg.Append("Settings Read.");
            // The whole block goes out as one message, so its lines stay together in both the log
            // box and the log file.
            sLogMsg = sbLogMsg.ToString();
            LogToRTB(sLogMsg, clrOutput);
            CGeneral.LogToFile(sLogMsg);
        }

        /// <summary>
        /// Sets the device name and type for each of the three engines. These values have to be in
        /// place before the Connect_* methods run.
        /// </summary>
        private void LoadConfigWrapEngine()
        {
            StringBuilder sbLogMsg;
            sbLogMsg = new StringBuilder();
            sbLogMsg.Append("Wrapper Engine Settings: " + CGeneral.sLogNewLine);
            sbLogMsg.Append("EngREQ: " + CGeneral.sLogNewLine);

            EngREQ.sDevice = (Configuration.AppSettings["DD_REQ"] ?? "").Trim();
            sbLogMsg.Append("   DD_REQ: " + EngREQ.sDevice + CGeneral.sLogNewLine);
            EngREQ.sDDType = (Configuration.AppSettings["DD_REQ_TYPE"] ?? "").Trim();
            sbLogMsg.Append("   DD_REQ_TYPE: " + EngREQ.sDDType + CGeneral.sLogNewLine);
            sbLogMsg.Append("EngORD: " + CGeneral.sLogNewLine);
            EngORD.sDevice = (Configuration.AppSettings["DD_ORD"] ?? "").Trim();
            sbLogMsg.Append("   DD_ORD: " + EngORD.sDevice + CGeneral.sLogNewLine);
            EngORD.sDDType = (Configuration.AppSettings["DD_ORD_TYPE"] ?? "").Trim();
            sbLogMsg.Append("   DD_ORD_TYPE: " + EngORD.sDDType + CGeneral.sLogNewLine);
            sbLogMsg.Append("EngFIXC: " + CGeneral.sLogNewLine);
            EngFIXC.sDevice = (Configuration.AppSettings["DD_FIXC"] ?? "").Trim();
            sbLogMsg.Append("   DD_FIXC: " + EngFIXC.sDevice + CGeneral.sLogNewLine);
            EngFIXC.sDDType = (Configuration.AppSettings["DD_FIXC_TYPE"] ?? "").Trim();
            sbLogMsg.Append("   DD_FIXC_TYPE: " + EngFIXC.sDDType + CGeneral.sLogNewLine);
            sbLogMsg.Append("Settings Read.");
            sLogMsg = sbLogMsg.ToString();
            LogToRTB(sLogMsg, clrOutput);
            CGeneral.LogToFile(sLogMsg);
        }

        /// <summary>
        /// Reads the auto-login ID and password into CGeneral. Only the ID is added to the log
        /// text, so the password appears in neither the log box nor the file.
        /// </summary>
        private void LoadConfigAutoLogin()
        {
            StringBuilder sbLogMsg;
            sbLogMsg = new StringBuilder();
            sbLogMsg.Append("Auto-login Config Settings: " + CGeneral.sLogNewLine);
            CGeneral.sAutoLoginId = (Configuration.AppSettings["LOGIN_ID"] ?? "").Trim();
            sbLogMsg.Append("LOGIN_ID: " + CGeneral.sAutoLoginId + CGeneral.sLogNewLine);
            CGeneral.sAutoLoginPwd = (Configuration.AppSettings["LOGIN_PASSWORD"] ?? "").Trim();
            sbLogMsg.Append("Settings Read.");
            sLogMsg = sbLogMsg.ToString();
            LogToRTB(sLogMsg, clrOutput);
            CGeneral.LogToFile(sLogMsg);
        }


        /// <summary>
        /// Reads the remaining switches. ONE_FILE_PER_TRADE later decides whether frmConsole_Shown
        /// opens the shared output stream.
        /// </summary>
        private void LoadConfigOthers()
        {
            string sConfigValue;
            StringBuilder sbLogMsg;
            sbLogMsg = new StringBuilder();
            sbLogMsg.Append("Other Config Settings: " + CGeneral.sLogNewLine);
            sConfigValue = (Configuration.AppSettings["ONE_FILE_PER_TRADE"] ?? "").Trim();
            // Only an exact, case-sensitive "Y" after trimming turns the switch on; "y", "Yes" or
            // an empty value leave it off.
            CGeneral.bFPT = (sConfigValue == "Y");
            sbLogMsg.Append("ONE_FILE_PER_TRADE: " + sConfigValue + CGeneral.sLogNewLine);
            sbLogMsg.Append("Settings Read.");
            sLogMsg = sbLogMsg.ToString();
            LogToRTB(sLogMsg, clrOutput);
            CGeneral.LogToFile(sLogMsg);
        }

        /// <summary>
        /// Runs the four loaders in order. The first exception stops the rest and is rethrown with
        /// "[LoadConfigVars]: " in front.
        /// </summary>
        private void LoadConfigVars()
        {
            try
            {
                sLogMsg = "Loading configuration variable values...";
                LogToRTB(sLogMsg, clrInfo);
                CGeneral.LogToFile(sLogMsg);

                // InitWrapper reads the values set here, so this loader must finish before the
                // wrapper starts.
                LoadConfigAppServer();
                LoadConfigWrapEngine();
                LoadConfigAutoLogin();
                LoadConfigOthers();

                sLogMsg = "Done.";
                LogToRTB(sLogMsg, clrOutput);
                CGeneral.LogToFile(sLogMsg);
            }
            catch (Exception excp)
            {
                throw new Exception("[LoadConfigVars]: " + excp.Message);
            }
        }
        #endregion

        #region Build Output File Name...

        /// <summary>
        /// Builds the full output file path for one output kind from three optional settings keyed
        /// by that kind: folder, name style and extension. For example, with kind "NCX_FO" and none
        /// of them set, it returns the Output folder plus NCX_FO_TRADE_ followed by day, month and
        /// year separated by underscores, then ".txt".
        /// </summary>
        private string BuildOutputFileName(string sXS)
        {
            string sFullFileName;
            try
            {
                sFullFileName = (Configuration.AppSettings["DATA_FILE_PATH_" + sXS] ?? "").Trim();
                if (string.IsNullOrEmpty(sFullFileName))
                {
                    // With no folder set for this kind, the default Output folder from InitPaths
                    // is used.
                    sFullFileName = CGeneral.sOutputPath;
                }
                // The folder is checked before any name is built, and a missing folder is never
                // created here.
                if (!Directory.Exists(sFullFileName))
                {
                    throw new Exception("Output folder not found: " + sFullFileName);
                }
                // A trailing backslash is added only when missing, so both "D:\out" and "D:\out\"
                // end up as the same prefix.
                if (!sFullFileName.EndsWith("\\"))
                {
                    sFullFileName = sFullFileName + "\\";
                }
                string sFileNameStyle;
                sFileNameStyle = (Configuration.AppSettings["FILE_NAME_STYLE_" + sXS] ?? "").Trim();
                if (string.IsNullOrEmpty(sFileNameStyle))
                {
                    // Day and month are padded to two digits; the year is written in full.
                    sFullFileName = sFullFileName + sXS
                        + "_TRADE_" + DateTime.Now.Day.ToString().PadLeft(2, '0')
                        + "_" + DateTime.Now.Month.ToString().PadLeft(2, '0')
                        + "_" + DateTime.Now.Year.ToString();
                }
                else
                {
                    string[] saFileNameBld;
                    string sBld;
                    // The style is a list of parts separated by '#', each part being a comma pair.
                    // For example, "CON,ABC#DT,DD#DT,MM" adds the text ABC, then the two-digit
                    // day, then the two-digit month.
                    saFileNameBld = sFileNameStyle.Split(new char[] { '#' });
                    foreach (string sFNameBld in saFileNameBld)
                    {
                        // Column 1 of the part chooses its kind. Kinds other than DT and CON add
                        // nothing, and so does a DT part whose column 2 is not DD, MM or YYYY.
                        sBld = CGeneral.GetCol(sFNameBld, ",", 1);
                        switch (sBld)
                        {
                            case "DT":
                                if (CGeneral.GetCol(sFNameBld, ",", 2) == "DD")
                                {
                                    sFullFileName = sFullFileName + DateTime.Now.Day.ToString().PadLeft(2, '0');
                                }
                                if (CGeneral.GetCol(sFNameBld, ",", 2) == "MM")
                                {
                                    sFullFileName = sFullFileName + DateTime.Now.Month.ToString().PadLeft(2, '0');
                                }
                                if (CGeneral.GetCol(sFNameBld, ",", 2) == "YYYY")
                                {
                                    sFullFileName = sFullFileName + DateTime.Now.Year.ToString();
                                }
                                break;
                            case "CON":
                                // For a CON part, column 2 is appended as literal text.
                                sFullFileName = sFullFileName + CGeneral.GetCol(sFNameBld, ",", 2);
                                break;
                        }
                    }
                }
                string sCustomExt;
                sCustomExt = (Configuration.AppSettings["CUSTOM_FILE_EXT_" + sXS] ?? "").Trim();
                if (string.IsNullOrEmpty(sCustomExt))
                {
                    sFullFileName = sFullFileName + ".txt";
                }
                else
                {
                    // The extension may be given with or without its dot; "csv" and ".csv" both
                    // yield ".csv".
                    if (!sCustomExt.StartsWith("."))
                    {
                        sCustomExt = "." + sCustomExt;
                    }
                    sFullFileName = sFullFileName + sCustomExt;
                }
                sLogMsg = "    [" + sXS + "]: " + sFullFileName;
                LogToRTB(sLogMsg, clrInfo);
                CGeneral.LogToFile(sLogMsg);
            }
            catch (Exception excp)
            {
                // The wrapped message starts with "BuildFileName(): ", followed by the inner
                // message such as the missing-folder text.
                throw new Exception("BuildFileName(): " + excp.Message);
            }
            return sFullFileName;
        }
        #endregion

        #region Start/Stop output streams...
        /// <summary>
        /// Opens the single shared trade output file. It is called only when ONE_FILE_PER_TRADE is
        /// not Y.
        /// </summary>
        private void InitOutputStreams()
        {
            sLogMsg = "Initializing output streams...";
            LogToRTB(sLogMsg, clrInfo);
            CGeneral.LogToFile(sLogMsg);

            // FileMode.Create empties an existing file of the same name. With the default style,
            // which names the file only down to the day, a second start on the same day replaces
            // that day's file.
            CGeneral.fsTrdNcxFo = new FileStream(BuildOutputFileName("NCX_FO"), FileMode.Create, FileAccess.Write, FileShare.Read);
            CGeneral.swTrdNcxFo = new StreamWriter(CGeneral.fsTrdNcxFo);

            sLogMsg = "Output streams initialized.";
            LogToRTB(sLogMsg, clrOutput);
            CGeneral.LogToFile(sLogMsg);
        }

        /// <summary>
        /// Flushes and closes the shared output stream. Its own catch absorbs any failure, for
        /// example when the streams were never opened because ONE_FILE_PER_TRADE is Y.
        /// </summary>
        private void CloseOutputStreams()
        {
            sLogMsg = "Closing output streams...";
            LogToRTB(sLogMsg, clrInfo);
            CGeneral.LogToFile(sLogMsg);
            try
            {
                // The writer is flushed before the file stream, so text still buffered in the
                // writer reaches the file before the stream closes.
                CGeneral.swTrdNcxFo.Flush();
                CGeneral.fsTrdNcxFo.Flush();
                CGeneral.fsTrdNcxFo.Close();
                CGeneral.fsTrdNcxFo.Dispose();
                CGeneral.swTrdNcxFo.Close();
                CGeneral.swTrdNcxFo.Dispose();
            }
            catch { }
            sLogMsg = "Output streams closed.";
            LogToRTB(sLogMsg, clrOutput);
            CGeneral.LogToFile(sLogMsg);
        }
        #endregion

        /// <summary>
        /// Starts the wrapper with the settings read by LoadConfigAppServer. The arguments are
        /// passed by position, so their order must match the order of Initialize's parameters.
        /// </summary>
        private void InitWrapper()
        {
            try
            {
                Wrapper.Initialize(Application.ProductName,
                            CGeneral.sMmlLocBrokAddr,
                            CGeneral.sMmlLicSrvrAddr,
                            CGeneral.sMmlDmnSrvrAddr,
                            CGeneral.sMmlDomainName,
                            CGeneral.sMmlLoggerAddr,
                            CGeneral.sMmlLogType,
                            CGeneral.sMmlLoggerFile,
                            CGeneral.sMmlUser,
                            CGeneral.sMmlFilesDir,
                            CGeneral.sMmlSslCertName,
                            CGeneral.sMmlSslClntAuthFile,
                            CGeneral.sMmlSslClntCertFile,
                            CGeneral.sMmlSslClntKeyFile);
            }
            catch (Exception excp)
            {
                throw new Exception("[InitWrapper]: " + excp.Message);
            }
        }

        /// <summary>
        /// Closes the wrapper and then detaches its callbacks. Any callbacks raised during Close
        /// can still reach this form, because the callbacks are cleared only afterwards.
        /// </summary>
        private void CloseWrapper()
        {
            Wrapper.Close(); // Closes all open connections...
            Wrapper.CnnStatusCB = null;
            Wrapper.WrapperStatusCB = null;
        }

        /// <summary>
        /// Connects the EngREQ engine and then starts it. Any failure is rethrown with the method
        /// name, so the startup message shows which engine failed.
        /// </summary>
        private void Connect_EngREQ()
        {
            try
            {
                EngREQ.Connect(); // Connect...
                EngREQ.oEngine.Start(); // Start the engine...
            }
            catch (Exception excp)
            {
                throw new Exception("[Connect_EngREQ]: " + excp.Message);
            }
        }

        /// <summary>
        /// Same sequence as Connect_EngREQ, for the EngORD engine.
        /// </summary>
        private void Connect_EngORD()
        {
            try
            {
                EngORD.Connect(); // Connect...
                EngORD.oEngine.Start(); // Start the engine...
            }
            catch (Exception excp)
            {
                throw new Exception("[Connect_EngORD]: " + excp.Message);
            }
        }

        /// <summary>
        /// Same sequence for EngFIXC. Its admin socket is the one that Wrapper_CnnStatCB watches to
        /// start recon, and ReconOption sends requests through its engine.
        /// </summary>
        private void Connect_EngFIXC()
        {
            try
            {
                EngFIXC.Connect(); // Connect...
                EngFIXC.oEngine.Start(); // Start the engine...
            }
            catch (Exception excp)
            {
                throw new Exception("[Connect_EngFIXC]: " + excp.Message);
            }
        }

        /// <summary>
        /// Ends startup. It hides the starting banner, restores the cursor set in frmConsole_Shown
        /// and tells listeners that the window is shown. It runs again after every recon request
        /// that completes with Output.
        /// </summary>
        private void FormReady()
        {
            sLogMsg = "Ready.";
            LogToRTB(sLogMsg, clrOutput);
            CGeneral.LogToFile(sLogMsg);
            lblStartingMsg.Visible = false;

            FireStatusEvent("Output", "Window shown.");
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Sends a recon request of type MID or OVERALL when the logged-in user type is ADMIN.
        /// OVERALL is sent once after login; MID is sent when the EngFIXC connection reopens. The
        /// window becomes ready only when the request's callback reports Output, or at once for a
        /// non-ADMIN user after OVERALL.
        /// </summary>
        private void ReconOption(string sReconType)
        {
            // Only ADMIN user types send a recon request...
            if (CGeneral.sUserType == "ADMIN")
            {
                // Type checking and normalising happen only for ADMIN users; " mid " becomes "MID"
                // and passes.
                sReconType = sReconType.Trim().ToUpper();
                if (sReconType != "MID" && sReconType != "OVERALL")
                {
                    throw new Exception("Invalid recon type: " + sReconType);
                }
                // Clearing the stamp makes OVERALL start from nothing, whereas MID sends the stamp
                // last stored in CGeneral.
                if (sReconType == "OVERALL") CGeneral.sReconUsecsNcxFo = ""; // Start fresh this time (initially after login)...
                
                // The header flag is reset before every request, so that later code can tell
                // whether this request's header has arrived.
                CGeneral.bReconHdrReceived = false;

                sLogMsg = "Login User-Type is ADMIN. Sending " + sReconType + " recon request for Broker: " + CGeneral.sLoginBroker + " (Last Stamp: '" + CGeneral.sReconUsecsNcxFo + "')";
                CGeneral.LogToFile(sLogMsg);
                LogToRTB(sLogMsg, clrInfo);
                try
                {
                    // Each request gets a new callback object, and the field is replaced. The
                    // handler uses this to tell a late reply to an earlier request from the
                    // current one.
                    oRqTrdReconAdptrNcxFoCB = new TrdReconAdptrNcxFoCB();
                    oRqTrdReconAdptrNcxFoCB.CBEvent += oRqTrdReconAdptrNcxFoCB_CBEvent;
                    // The request name ends with the login broker, so each broker maps to its own
                    // request name.
                    WrpMsg oRqMsg = (new WrpRequest("start_trade_reconciliation_adapter_ncx_fo_" + CGeneral.sLoginBroker)).GetRqMsg();
                    oRqMsg.MsgAddDataString(64027, CGeneral.sLoginLocationId); // Location ID (for the selected broker)...
                    oRqMsg.MsgAddDataString(54026, CGeneral.sReconUsecsNcxFo); // Recon_Mic (microseconds of the last trade received, once recon begins)...
                    // The request goes through the EngFIXC engine, and its replies come back
                    // through the callback object's CBEvent.
                    EngFIXC.oEngine.AddRq(oRqMsg, oRqTrdReconAdptrNcxFoCB, null);
                    CGeneral.LogReqSent(oRqMsg, "");
                }
                catch (Exception excp)
                {
                    // Failures are rethrown with the recon type. The MID caller logs them, while
                    // the OVERALL caller sends them to the startup catch, which closes the
                    // application.
                    throw new Exception("Could not send " + sReconType + " recon request: " + excp.Message);
                }
            }
            else
            {
                sLogMsg = "Login User-Type is NOT ADMIN. Recon skipped."; // User type is not ADMIN...
                CGeneral.LogToFile(sLogMsg);
                LogToRTB(sLogMsg, clrInfo);

                // No recon reply will come for a non-ADMIN user, so the window is marked ready
                // here. The comparison uses the argument as passed, without trimming or
                // upper-casing.
                if (sReconType == "OVERALL")
                {
                    this.FormReady();
                }
            }
        }
#endregion

        #region Wrapper Status...
        /// <summary>
        /// Reports every wrapper connection state change. When the EngFIXC admin socket reopens
        /// after a successful login, it also sends a MID recon.
        /// </summary>
        private void Wrapper_CnnStatCB(string sAdminSocket, WrpCnnState oWrpCnnState, string sDDCnnState)
        {
            if (this.InvokeRequired)
            {
                // Invoke runs this same handler on the UI thread with the packed arguments and
                // waits for it to finish.
                this.Invoke(new dgt_Wrapper_CnnStatCB(Wrapper_CnnStatCB), new object[] { sAdminSocket, oWrpCnnState, sDDCnnState });
                return;
            }
            
            switch (oWrpCnnState)
            {
                case WrpCnnState.OPENED:
                    sLogMsg = "[" + sAdminSocket + "]: " + sDDCnnState;
                    LogToRTB(sLogMsg, clrOutput);
                    CGeneral.LogToFile(sLogMsg);
                    if (sAdminSocket == EngFIXC.sAdmSock)
                    {
                        // Before login this flag is false, which frmConsole_Shown sets just before
                        // the dialog. So the first opening during startup sends nothing, and the
                        // OVERALL recon after login covers that case.
                        if (CGeneral.bLoginSuccess)
                        {
                            CGeneral.bReconHdrReceived = false;
                            // Exceptions are logged rather than rethrown, because this runs from a
                            // wrapper callback and there is no caller to handle them.
                            try
                            {
                                ReconOption("MID");
                            }
                            catch (Exception excp)
                            {
                                sLogMsg = "[Exception]: " + excp.Message;
                                LogToRTB(sLogMsg, clrError);
                                CGeneral.LogToFile(sLogMsg);
                                this.Refresh();
                            }
                        }
                    }
                    break;
                // Losing or closing the EngFIXC connection resets the header flag, so a later
                // recon starts from a clean state.
                case WrpCnnState.BROKEN:
                    if (sAdminSocket == EngFIXC.sAdmSock)
                    {
                        CGeneral.bReconHdrReceived = false;
                    }
                    sLogMsg = "[" + sAdminSocket + "]: " + sDDCnnState;
                    LogToRTB(sLogMsg, clrError);
                    CGeneral.LogToFile(sLogMsg);
                    break;
                case WrpCnnState.CLOSED:
                    if (sAdminSocket == EngFIXC.sAdmSock)
                    {
                        CGeneral.bReconHdrReceived = false;
                    }
                    sLogMsg = "[" + sAdminSocket + "]: " + sDDCnnState;
                    LogToRTB(sLogMsg, clrError);
                    CGeneral.LogToFile(sLogMsg);
                    break;
                // States other than OPENED, BROKEN and CLOSED are only logged, in the info colour.
                default:
                    sLogMsg = "[" + sAdminSocket + "]: " + sDDCnnState;
                    LogToRTB(sLogMsg, clrInfo);
                    CGeneral.LogToFile(sLogMsg);
                    break;
            }
            this.Refresh();
        }

        /// <summary>
        /// Routes general wrapper status messages to the log box and log file, coloured by type.
        /// Unknown types use the info colour.
        /// </summary>
        private void Wrapper_StatusCB(string sStatusType, string sStatusMsg)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new dgt_Wrapper_StatusCB(Wrapper_StatusCB), new object[] { sStatusType, sStatusMsg });
                return;
            }
            
            switch (sStatusType)
            {
                case Wrapper.Status.Info:
                    LogToRTB(sStatusMsg, clrInfo);
                    CGeneral.LogToFile(sStatusMsg);
                    break;
                case Wrapper.Status.Output:
                    LogToRTB(sStatusMsg, clrOutput);
                    CGeneral.LogToFile(sStatusMsg);
                    break;
                case Wrapper.Status.Error:
                    LogToRTB(sStatusMsg, clrError);
                    CGeneral.LogToFile(sStatusMsg);
                    break;
                default:
                    LogToRTB(sStatusMsg, clrInfo);
                    CGeneral.LogToFile(sStatusMsg);
                    break;
            }
            this.Refresh();
        }
        #endregion

        /// <summary>
        /// Shuts the application down. Each step is wrapped so that a failure in one does not skip
        /// the later ones. This also runs after a startup failure, so some parts may never have
        /// been opened.
        /// </summary>
        private void frmConsole_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Shutdown order: wrapper, output streams, handlers, then the log file last so that
            // every earlier step can still be logged. The tray icon goes first: left shown, Mono
            // removes it at runtime shutdown and waits there on the ended message loop.
            oNotifyIcon1.Visible = false;
            // The terminating banner is shown and painted at once, because the steps below can
            // block the UI thread for a while.
            lblTerminatingMsg.Visible = true;
            LogToRTB("PLEASE WAIT while the application terminates (DO NOT FORCE CLOSE)...", clrInfo);
            CGeneral.LogToFile("Application terminating...");
            this.Refresh();

            // Close Wrapper...
            try
            {
                sLogMsg = "Closing Wrapper...";
                LogToRTB(sLogMsg, clrInfo);
                CGeneral.LogToFile(sLogMsg);
                CloseWrapper();
                sLogMsg = "Wrapper Closed.";
                LogToRTB(sLogMsg, clrOutput);
                CGeneral.LogToFile(sLogMsg);
            }
            catch { }
            // CloseOutputStreams catches its own errors, so it needs no outer try here.
            CloseOutputStreams();

            try
            {
                // Handlers are removed only after the wrapper and streams have closed, so their
                // final status messages can still be shown.
                RemHandlers();
            }
            catch { }
            try
            {
                // "End." is the last line written before the log file is flushed and closed; calls
                // to LogToFile after this point have no open writer to use.
                LogToRTB("End.", clrInfo);
                CGeneral.LogToFile("End.");
                CGeneral.swLog.Flush();
                CGeneral.fsLog.Flush();
                CGeneral.fsLog.Close();
                CGeneral.fsLog.Dispose();
                CGeneral.swLog.Close();
                CGeneral.swLog.Dispose();
            }
            catch { }
            // Listeners are told last, after every resource has been released.
            FireStatusEvent("Closing", "Window closing.");
        }

        /// <summary>
        /// Runs the whole startup sequence once the window is visible. Each step depends on the one
        /// before it: paths, then log file, then settings, then output stream, wrapper and engines,
        /// then login and recon. The first exception aborts the remaining steps and closes the
        /// application.
        /// </summary>
        private void frmConsole_Shown(object sender, EventArgs e)
        {
            // The wait cursor stays on until FormReady, or until the form closes.
            this.Cursor = Cursors.WaitCursor;
            try
            {
                lblStartingMsg.Visible = true;
                // Colours are assigned before the first LogToRTB call, because an unset Color
                // field is Color.Empty.
                clrInfo = Color.Silver;
                clrOutput = Color.LimeGreen;
                clrError = Color.SandyBrown;
                ClearRTB();
                LogToRTB("Starting. Please wait...", clrInfo);

                this.Refresh();
                // Handlers are attached before the wrapper and engines start, so status messages
                // from the earliest steps are not lost.
                AddHandlers();
                InitInstance();
                InitPaths();
                SetupLogFile();
                LoadConfigVars();

                // Only the DB credentials window; its handlers save, log and close the program.
                if (bDBPwd)
                {
                    // In DB password mode, no output stream, wrapper or engine is started. The
                    // form stays open until the DB window reports a result, and that handler then
                    // closes the whole application.
                    oFrmDBPwd = new frmDBPwd();
                    oFrmDBPwd.StatusEvent += oFrmDBPwd_StatusEvent;
                    oFrmDBPwd.Show(this);
                    return;
                }

                this.Refresh();

                // When ONE_FILE_PER_TRADE is Y, the shared output stream is never opened, so
                // CloseOutputStreams later has nothing open to close.
                if (CGeneral.bFPT)
                {
                    sLogMsg = "Initializing output streams: Skipped because ONE_FILE_PER_TRADE is Y.";
                    CGeneral.LogToFile(sLogMsg);
                    LogToRTB(sLogMsg, clrInfo);
                    this.Refresh();
                }
                else
                {
                    InitOutputStreams();
                    this.Refresh();
                }

                // The wrapper must be initialised before any engine connects.
                InitWrapper();

                this.Refresh();
                // Engines connect one at a time in the order REQ, ORD, FIXC, and a failure in one
                // stops the rest.
                Connect_EngREQ();

                this.Refresh();
                Connect_EngORD();

                this.Refresh();
                Connect_EngFIXC();

                this.Refresh();
                // Cleared before the dialog opens, so connection callbacks that arrive while the
                // dialog is open do not send a MID recon. This form only ever sets it to false; it
                // is read once the dialog returns.
                CGeneral.bLoginSuccess = false;
                sLogMsg = "Loading Login window...";
                LogToRTB(sLogMsg, clrInfo);
                CGeneral.LogToFile(sLogMsg);
                oFrmLogin = new frmLogin();
                oFrmLogin.StatusEvent += oFrmLogin_StatusEvent;
                // The dialog is modal. The login form's OK or Cancelled event closes it, and
                // execution then continues below. On failure this form is closed here, once the
                // dialog's loop has ended (closed inside it, Mono's message loop never ends).
                oFrmLogin.ShowDialog(this);

                // If already LOGGED_ON, start subscriptions and initiate recovery...
                if (CGeneral.bLoginSuccess)
                {
                    // Subscriptions are placed before the OVERALL recon is requested.
                    EngFIXC.PlaceSubscriptions();

                    this.ReconOption("OVERALL");
                }
                else
                {
                    // Closing here, after ShowDialog has returned, triggers frmConsole_FormClosing
                    // and the full shutdown sequence.
                    this.Close();
                }
            }
            catch (Exception excp)
            {
                // The starting banner is hidden, so that only the error and the message box remain
                // visible.
                lblStartingMsg.Visible = false;
                sLogMsg = "Startup Exception (application will close): " + excp.Message;
                LogToRTB(sLogMsg, clrError);
                CGeneral.LogToFile(sLogMsg);
                this.Refresh();
                MessageBox.Show(sLogMsg + Environment.NewLine + "Application will now terminate.", "Startup Exception!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                FireStatusEvent("Error", "[Shown]: " + excp.Message);
                // The message box is modal, so the form closes only after the user acknowledges
                // it.
                this.Close();
            }
        }

        /// <summary>
        /// Minimising hides the window, leaving only the tray icon. The tray's Restore item brings
        /// the window back.
        /// </summary>
        private void frmConsole_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.Hide();
            }
        }

        // Context menu events...
        private void mnuCntxtRestore_Click(object sender, EventArgs e)
        {
            // Show alone would leave the window minimised, so the state is set back to Normal and
            // the window is activated.
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.Activate();
        }

        private void mnuCntxtClose_Click(object sender, EventArgs e)
        {
            // Triggers the same shutdown path as closing the window itself.
            this.Close();
        }

        /// <summary>
        /// Routes status events raised through CGeneral. A "nexus_exit" event also closes the
        /// application.
        /// </summary>
        private void CGeneral_StatusEvent(string sEvtType, string sEvtMsg)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new dgt_CGeneral_StatusEvent(CGeneral_StatusEvent), new object[] { sEvtType, sEvtMsg });
                return;
            }
            
            switch (sEvtType)
            {
                case Wrapper.Status.Output:
                    CGeneral.LogToFile(sEvtMsg);
                    LogToRTB(sEvtMsg, clrOutput);
                    break;
                case Wrapper.Status.Error:
                    CGeneral.LogToFile(sEvtMsg);
                    LogToRTB(sEvtMsg, clrError);
                    break;
                case "nexus_exit":
                    CGeneral.LogToFile(sEvtMsg);
                    LogToRTB(sEvtMsg, clrInfo);
                    // Closing from inside the handler runs frmConsole_FormClosing after the
                    // message has been logged.
                    this.Close();
                    break;
                default:
                    CGeneral.LogToFile(sEvtMsg);
                    LogToRTB(sEvtMsg, clrInfo);
                    break;
            }
            // Only messages containing "[CEOD" force an immediate repaint; others appear at the
            // next normal paint.
            if (sEvtMsg.Contains("[CEOD"))
            {
                this.Refresh();
            }
        }



        // Engine activity event...
        private void EngREQ_StatusEvent(string sStatusType, string sStatusMsg)
        {
            // There is no InvokeRequired check here, because LogToRTB moves itself onto the UI
            // thread. LogToFile runs on the thread that raised the event.
            switch (sStatusType)
            {
                case Wrapper.Status.Output:
                    CGeneral.LogToFile(sStatusMsg);
                    LogToRTB(sStatusMsg, clrOutput);
                    break;
                case Wrapper.Status.Error:
                    CGeneral.LogToFile(sStatusMsg);
                    LogToRTB(sStatusMsg, clrError);
                    break;
                default:
                    CGeneral.LogToFile(sStatusMsg);
                    LogToRTB(sStatusMsg, clrInfo);
                    break;
            }
        }

        // Engine activity event...
        private void EngORD_StatusEvent(string sStatusType, string sStatusMsg)
        {
            // Also receives EngFIXC status events (see AddHandlers), which are coloured by the
            // same rules.
            switch (sStatusType)
            {
                case Wrapper.Status.Output:
                    CGeneral.LogToFile(sStatusMsg);
                    LogToRTB(sStatusMsg, clrOutput);
                    break;
                case Wrapper.Status.Error:
                    CGeneral.LogToFile(sStatusMsg);
                    LogToRTB(sStatusMsg, clrError);
                    break;
                default:
                    CGeneral.LogToFile(sStatusMsg);
                    LogToRTB(sStatusMsg, clrInfo);
                    break;
            }
        }

        /// <summary>
        /// Handles results from the DB password window. Element 0 is the event type and element 1
        /// the message, so every handled type needs at least two elements. Unknown types are
        /// ignored.
        /// </summary>
        private void oFrmDBPwd_StatusEvent(string[] saEvtMsg)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new dgtFrmDBPwd_StatusEvent(oFrmDBPwd_StatusEvent), new object[] { saEvtMsg });
                return;
            }
            switch (saEvtMsg[0])
            {
                case "InitException":
                    CGeneral.LogToFile(saEvtMsg[1]);
                    LogToRTB(saEvtMsg[1], clrError);
                    oFrmDBPwd_CloseWindow();
                    break;
                // Info messages go only to the log file, not to the log box.
                case "Info":
                    CGeneral.LogToFile(saEvtMsg[1]);
                    break;
                case "Exception":
                    CGeneral.LogToFile("Set DB Pwd failed: " + saEvtMsg[1]);
                    LogToRTB("Set DB Pwd failed: " + saEvtMsg[1], clrError);
                    oFrmDBPwd_CloseWindow();
                    break;
                case "OK":
                    CGeneral.LogToFile(saEvtMsg[1]);
                    oFrmDBPwd_CloseWindow();
                    break;
            }
        }

        /// <summary>
        /// Detaches from the DB window, closes it and informs the user. It then closes the console,
        /// because this mode never runs the normal startup.
        /// </summary>
        private void oFrmDBPwd_CloseWindow()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new dgtFrmDBPwd_CloseWindow(oFrmDBPwd_CloseWindow));
                return;
            }
            // Unsubscribing before Close prevents the closing window from sending a further event
            // back to this handler.
            oFrmDBPwd.StatusEvent -= oFrmDBPwd_StatusEvent;
            oFrmDBPwd.Close();
            oFrmDBPwd = null;
            CGeneral.LogToFile("DB Pwd window closing.");
            MessageBox.Show("Application needs to close due to config operations." + Environment.NewLine + "If there were exceptions, please do the needful before starting it again." + Environment.NewLine + "Application will now terminate.", "DB Pwd Settings!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            this.Close();
        }

        private void frmConsole_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles events from the login dialog. Cancelled, OK and InitException close the dialog,
        /// which lets ShowDialog in frmConsole_Shown return. Exception and Info only log, so the
        /// dialog stays open.
        /// </summary>
        private void oFrmLogin_StatusEvent(string sEvtType, string sEvtMsg)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new dgtFrmLogin_StatusEvent(oFrmLogin_StatusEvent), new object[] { sEvtType, sEvtMsg });
                return;
            }
            switch (sEvtType)
            {
                case "Exception":
                    CGeneral.LogToFile(sEvtMsg);
                    LogToRTB(sEvtMsg, clrError);
                    break;
                case "InitException":
                    CGeneral.LogToFile(sEvtMsg);
                    LogToRTB(sEvtMsg, clrError);
                    oFrmLogin_CloseWindow();
                    break;
                case Wrapper.Status.Info:
                    CGeneral.LogToFile(sEvtMsg);
                    LogToRTB(sEvtMsg, clrInfo);
                    break;
                case "Cancelled":
                    CGeneral.LogToFile(sEvtMsg);
                    LogToRTB(sEvtMsg, clrError); // Show User Cancelled message in red...
                    lblStartingMsg.Visible = false;
                    oFrmLogin_CloseWindow();
                    break;
                case "OK":
                    CGeneral.LogToFile(sEvtMsg);
                    LogToRTB(sEvtMsg, clrOutput); // Show User Log-on Successful message in green...
                    oFrmLogin_CloseWindow();
                    break;
            }
        }

        /// <summary>
        /// Hides, detaches and closes the modal login dialog, which ends its ShowDialog call. On
        /// failure it warns the user here; frmConsole_Shown then closes the form.
        /// </summary>
        private void oFrmLogin_CloseWindow()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new dgtFrmLogin_CloseWindow(oFrmLogin_CloseWindow));
                return;
            }

            // Focus returns to the log box before the dialog goes, so activation comes back to
            // this window.
            txtStatusLogs.Focus(); // Take activation of window back to status RTB...
            oFrmLogin.Hide();
            oFrmLogin.StatusEvent -= oFrmLogin_StatusEvent;
            oFrmLogin.Close();
            oFrmLogin = null;
            CGeneral.LogToFile("Login window closing.");
            // A failed or cancelled login closes the whole application (frmConsole_Shown closes
            // it once the dialog has returned).
            if (!CGeneral.bLoginSuccess)
            {
                MessageBox.Show("Application needs to close due to login failure." + Environment.NewLine + "Application will now terminate.", "Login Failed!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Handles progress and results of a recon request. The handler receives the callback
        /// object that raised the event, so a reply to an older request is detached correctly even
        /// after a newer request has replaced the field.
        /// </summary>
        void oRqTrdReconAdptrNcxFoCB_CBEvent(TrdReconAdptrNcxFoCB oCB, string sEvtType, string sEvtMsg)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new dgt_oRqTrdReconAdptrNcxFoCB_CBEvent(oRqTrdReconAdptrNcxFoCB_CBEvent), new object[] { oCB, sEvtType, sEvtMsg });
                return;
            }

            switch (sEvtType)
            {
                // Output and Error end the request: the handler is detached from the callback that
                // ended, and the reference dropped unless a later request has replaced it. Only
                // Output marks the window ready. Other types are progress messages
                // and keep the subscription.
                case "Output":
                    oCB.CBEvent -= oRqTrdReconAdptrNcxFoCB_CBEvent;
                    if (oRqTrdReconAdptrNcxFoCB == oCB) oRqTrdReconAdptrNcxFoCB = null;
                    CGeneral.LogToFile(sEvtMsg);
                    LogToRTB(sEvtMsg, clrOutput);
                    this.Refresh();
                    // FormReady runs every time a request ends with Output, including the MID
                    // requests sent after a reconnect, so "Ready." and the shown event can repeat.
                    this.FormReady();
                    break;
                case "Error":
                    oCB.CBEvent -= oRqTrdReconAdptrNcxFoCB_CBEvent;
                    if (oRqTrdReconAdptrNcxFoCB == oCB) oRqTrdReconAdptrNcxFoCB = null;
                    CGeneral.LogToFile(sEvtMsg);
                    LogToRTB(sEvtMsg, clrError);
                    this.Refresh();
                    // An Error ends the request but does not call FormReady, so the starting
                    // banner and the wait cursor stay as they were.
                    break;
                default:
                    CGeneral.LogToFile(sEvtMsg);
                    LogToRTB(sEvtMsg, clrInfo);
                    this.Refresh();
                    break;
            }
        }
        #endregion
    }
}

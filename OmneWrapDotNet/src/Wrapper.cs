/*
 * Holds the process-wide state that ties application pages and request callbacks to engines, and
 * converts between the engine's OMNM and OMRequest objects and the WrpMsg and WrpRequest types.
 * Initialize must run first: it resolves the application assembly, stores the trimmed environment
 * values, creates the request-table lock and applies the environment through SetEnvironment.
 * CreateEngine then builds one WrpEngine per admin socket and sends its status and connection
 * events through FireStatusCB and FireCnnStatusCB to the public callbacks. Pages stored by
 * AddSrvcPage are found again by GetPageInstance, request callbacks stored by AddRqInfo are taken
 * out by RemRqInfo, and Close tears all of it down.
 */
using System;
using System.Collections.Generic;
using System.Text;

using com.omnesys.omne.om;
using com.omnesys.omne.ose;
using com.omnesys.omne.divdns;
using com.omnesys.omne.@base;
using com.omnesys.omne.intf;

namespace OmneWrapDotNet
{
    /// <summary>
    /// This is the main entry point class for the API.
    /// </summary>
    public static class Wrapper
    {
        #region Declarations
        /// <summary>
        /// Module information.
        /// </summary>
        internal static string sPackage = "OmneWrapDotNet";
        internal static string sVersion = "1.1.1.0";

        /// <summary>
        /// NOTE: Values are set only in Initialize!
        /// </summary>
        static string sEnvLocBrokAddr = "";
        static string sEnvLicSrvrAddr = "";
        static string sEnvDmnSrvrAddr = "";
        static string sEnvDomainName = "";
        static string sEnvLoggerAddr = "";
        static string sEnvLogType = "";
        static string sEnvLoggerFile = "";
        static string sEnvUser = "";
        static string sEnvFilesDir = "";
        /// <summary>
        /// Besides being exported as MML_SSL_CERT_NAME when non-empty, this value is handed to
        /// every WrpEngine that CreateEngine builds.
        /// </summary>
        static string sEnvSslCertName = "";
        static string sEnvSslClntAuthFile = "";
        static string sEnvSslClntCertFile = "";
        static string sEnvSslClntKeyFile = "";

        /// <summary>
        /// Both are set by Initialize. oAppAsm is where AddSrvcPage looks up page types, and Close
        /// clears it, so pages can only be registered between Initialize and Close.
        /// </summary>
        internal static string sAppName;
        internal static System.Reflection.Assembly oAppAsm;

        /// <summary>
        /// Engines keyed by trimmed admin socket name. CreateEngine creates the table on first use,
        /// and Close empties it and sets it to null. No lock guards it.
        /// </summary>
        internal static Dictionary<string, WrpEngine> dctWrpEngine;
        /// <summary>
        /// Maps admin socket, then service name, to the page object that serves that service.
        /// AddSrvcPage creates the table on first use.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, object>> dctRegSrvc;
        /// <summary>
        /// Maps admin socket, then request id, to the callback holder of a pending request. Every
        /// access except the teardown in Close goes through oLckDctRqInfo.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, WrpRqCB>> dctReqInfo;
        /// <summary>
        /// Created by Initialize. AddRqInfo, GetRqIdList and RemRqInfo all lock on it, so before
        /// Initialize the lock statement throws on null.
        /// </summary>
        internal static object oLckDctRqInfo;
        internal static object oLckCurrTicks;

        /// <summary>
        /// Delegate for sending application-level messages and status.
        /// </summary>
        /// <param name="sStatusType">Kind of message or status that's being sent.</param>
        /// <param name="sStatusMsg">Message or status message that's being sent.</param>
        public delegate void WrapperStatusHandler(string sStatusType, string sStatusMsg);

        /// <summary>
        /// Delegate for DD connection status changes.
        /// </summary>
        /// <param name="sDDAdminSocket">Name of the admin socket.</param>
        /// <param name="oDDCnnState">Numeric state.</param>
        /// <param name="sDDCnnState">Text state.</param>
        public delegate void CnnStatusHandler(string sDDAdminSocket, WrpCnnState oDDCnnState, string sDDCnnState);

        /// <summary>
        /// Callback to handle application level message and status reporting.
        /// </summary>
        public static WrapperStatusHandler WrapperStatusCB;

        /// <summary>
        /// Callback to handle DD connection status changes.
        /// </summary>
        public static CnnStatusHandler CnnStatusCB;

        /// <summary>
        /// The status types that the wrapper and its engines fire.
        /// </summary>
        public static class Status
        {
            /// <summary>
            /// FireStatusCB is called with these same strings written as literals, so a handler can
            /// compare the status type against these constants.
            /// </summary>
            public const string Info = "Info";
            public const string Output = "Output";
            public const string Error = "Error";
        }
        #endregion

        #region Constructors
        #endregion

        #region Callbacks
        #endregion

        #region Raisers
        /// <summary>
        /// Handles the setting of the status.
        /// </summary>
        /// <param name="sStatusType"></param>
        /// <param name="sStatusMsg"></param>
        private static void FireStatusCB(string sStatusType, string sStatusMsg)
        {
            try {
                // Any exception from the handler is swallowed, so status reporting never breaks
                // the operation that reported. Every message, including those forwarded from
                // engines, gets the "[Wrapper]: " prefix.
                if (Wrapper.WrapperStatusCB != null) {
                    Wrapper.WrapperStatusCB(sStatusType, "[Wrapper]: " + sStatusMsg);
                }
            } catch { }
        }

        /// <summary>
        /// Handles the calling of the connection status event.
        /// </summary>
        /// <param name="sDDAdminSocket"></param>
        /// <param name="oDDCnnState"></param>
        /// <param name="sDDCnnState"></param>
        private static void FireCnnStatusCB(string sDDAdminSocket, WrpCnnState oDDCnnState, string sDDCnnState)
        {
            try {
                // The values are passed through unchanged. As in FireStatusCB, a throwing handler
                // is ignored.
                if (Wrapper.CnnStatusCB != null) {
                    Wrapper.CnnStatusCB(sDDAdminSocket, oDDCnnState, sDDCnnState);
                }
            } catch { }
        }
        #endregion

        #region Functions
        internal static void AddSrvcPage(string sAdminSocket, string sSrvc, string sPage)
        {
            if (dctRegSrvc == null) {
                dctRegSrvc = new Dictionary<string, Dictionary<string, object>>();
            }
            if (!dctRegSrvc.ContainsKey(sAdminSocket)) {
                dctRegSrvc.Add(sAdminSocket, new Dictionary<string, object>());
            }
            if (dctRegSrvc[sAdminSocket] == null) {
                dctRegSrvc[sAdminSocket] = new Dictionary<string, object>();
            }
            // A service can be registered only once per socket. The duplicate check runs before
            // any page is built, so a repeat registration leaves the existing page in place.
            if (dctRegSrvc[sAdminSocket].ContainsKey(sSrvc)) {
                throw new Exception("Duplicate registration existis.");
            }

            // The type name is the application name plus the page name. With sAppName "MyApp" and
            // sPage "QuotePage", the type "MyApp.QuotePage" is looked up in the assembly that
            // Initialize resolved.
            Type ty = oAppAsm.GetType(sAppName + "." + sPage);
            if (ty == null) {
                throw new Exception("[AddSrvcPage]: Could not resolve Page " + sAppName + "." + sPage);
            }
            // An empty Type[] asks for a public parameterless constructor. A page type without one
            // makes CreateInstance throw, and that exception leaves this method unwrapped.
            object oPage = RxCommon.CreateInstance(ty, new Type[] {}, new object[] {});
            if (oPage == null) {
                throw new Exception("[AddSrvcPage]: Could not link page " + sAppName + "." + sPage);
            }
            dctRegSrvc[sAdminSocket].Add(sSrvc, oPage);
        }

        /// <summary>
        /// Returns a copy of the service names, so the caller can iterate while pages are added or
        /// removed. An unknown socket, no registrations yet or any failure gives null. A socket
        /// whose services were all removed gives an empty array.
        /// </summary>
        internal static string[] GetSrvcList(string sAdminSocket)
        {
            try {
                if (dctRegSrvc == null) {
                    return null;
                }
                if (!dctRegSrvc.ContainsKey(sAdminSocket)) {
                    return null;
                }
                if (dctRegSrvc[sAdminSocket] == null) {
                    return null;
                }
                string[] arr = new string[dctRegSrvc[sAdminSocket].Keys.Count];
                dctRegSrvc[sAdminSocket].Keys.CopyTo(arr, 0);
                return arr;
            } catch {
                return null;
            }
        }

        /// <summary>
        /// A missing table, socket or service makes this a silent no-op, and any exception is
        /// swallowed. The page object is only dropped from the table; nothing is called on it.
        /// </summary>
        internal static void RemSrvcPage(string sAdminSocket, string sSrvc)
        {
            try {
                if (dctRegSrvc == null) {
                    return;
                }
                if (!dctRegSrvc.ContainsKey(sAdminSocket)) {
                    return;
                }
                if (dctRegSrvc[sAdminSocket] == null) {
                    return;
                }
                if (!dctRegSrvc[sAdminSocket].ContainsKey(sSrvc)) {
                    return;
                }
                dctRegSrvc[sAdminSocket][sSrvc] = null;
                dctRegSrvc[sAdminSocket].Remove(sSrvc);
            } catch { }
        }

        /// <summary>
        /// WrpStdPage.OMrunPage calls this for each incoming page request. A null result makes that
        /// caller return without invoking any page.
        /// </summary>
        internal static object GetPageInstance(string sAdminSocket, string sSrvc)
        {
            if (dctRegSrvc == null) {
                return null;
            }
            if (!dctRegSrvc.ContainsKey(sAdminSocket)) {
                return null;
            }
            if (dctRegSrvc[sAdminSocket] == null) {
                return null;
            }
            if (!dctRegSrvc[sAdminSocket].ContainsKey(sSrvc)) {
                return null;
            }
            return dctRegSrvc[sAdminSocket][sSrvc];
        }

        /// <summary>
        /// Copies every data item of every field as raw bytes and keeps the per-field order, so a
        /// field with three items becomes three entries under the same key. Any exception,
        /// including a field list that is not an ArrayList, makes the result null rather than a
        /// partial message.
        /// </summary>
        internal static WrpMsg OMNMToWrpMsg(OMNM oNM)
        {
            WrpMsg oMsg = new WrpMsg();
            try {
                System.Collections.ArrayList arrKeys = (System.Collections.ArrayList)oNM.OMgetFieldList();
                foreach (int key in arrKeys) {
                    int iDataCount = oNM.OMgetFieldCount(key);
                    for (int iDataIndex = 0; iDataIndex < iDataCount; iDataIndex++) {
                        OMByteBuffer oBuff = oNM.OMgetDataItem(key, iDataIndex);
                        byte[] baVal = oBuff.OMgetData();
                        oMsg.MsgAddDataBA(key, baVal);
                    }
                }
            } catch {
                oMsg = null;
            }
            return oMsg;
        }

        /// <summary>
        /// Reverses OMNMToWrpMsg. Fields are added in the order MsgGetFields returns them. Each
        /// item is wrapped in an OMByteBuffer unless it is null or empty, in which case the raw
        /// value goes to OMaddData as it is. A WrpMsg with no data makes MsgGetFields return null,
        /// the loop then throws, and the result is null, as for any other failure.
        /// </summary>
        internal static OMNM WrpMsgToOMNM(WrpMsg oMsg)
        {
            OMNM oNM = new OMNM();
            try {
                List<int> arrKeys = oMsg.MsgGetFields();
                foreach (int key in arrKeys) {
                    int iDataCount = oMsg.MsgGetDataCount(key);
                    for (int iDataIndex = 0; iDataIndex < iDataCount; iDataIndex++) {
                        byte[] baVal = oMsg.MsgGetDataBA(key, iDataIndex);
                        if (baVal == null || baVal.Length == 0) {
                            oNM.OMaddData(key, baVal);
                        } else {
                            oNM.OMaddData(key, new OMByteBuffer(baVal));
                        }
                    }
                }
            } catch {
                oNM = null;
            }
            return oNM;
        }

        /// <summary>
        /// Builds a WrpRequest named by the request string and fills reply slot 0 from the engine's
        /// first reply: its code message, then each reply message in order. iRpCount keeps the
        /// engine's full count, but only one slot exists. With a count of 3, GetRp(0) holds the
        /// converted reply and GetRp(1) and GetRp(2) return null.
        /// </summary>
        internal static WrpRequest OMRequestToWrpRequest(OMRequest oRq)
        {
            try {
                WrpRequest oWrpRq = new WrpRequest(oRq.OMgetRequest());
                oWrpRq.iRpCount = oRq.OMgetRpCount();
                if (oWrpRq.iRpCount > 0) {
                    OMNM oNM_CodeMsg = oRq.OMgetRp(0).OMgetRpCodeMsg();
                    oWrpRq.oaWrpRp[0].oCodeMsg = Wrapper.OMNMToWrpMsg(oNM_CodeMsg);
                    System.Collections.ArrayList arrRpMsgs = (System.Collections.ArrayList)oRq.OMgetRp(0).OMgetRpMsgs();
                    int iNumReturnedMsgs = arrRpMsgs.Count;
                    for (int iLoc = 0; iLoc < iNumReturnedMsgs; iLoc++) {
                        oWrpRq.oaWrpRp[0].oRpMsgs.Add(Wrapper.OMNMToWrpMsg((OMNM)arrRpMsgs[iLoc]));
                    }
                }
                return oWrpRq;
            } catch (Exception ex) { throw new Exception("[OMRequestToWrpRequest]: " + ex.Message); }
        }

        /// <summary>
        /// The whole check-and-add runs under oLckDctRqInfo, so two threads cannot both pass the
        /// duplicate check. A duplicate id throws and leaves the existing entry in place.
        /// </summary>
        internal static void AddRqInfo(string sAdminSocket, string sRequestId, WrpRqCB oWrpRqCB)
        {
            lock (oLckDctRqInfo) {
                if (dctReqInfo == null) {
                    dctReqInfo = new Dictionary<string, Dictionary<string, WrpRqCB>>();
                }
                if (!dctReqInfo.ContainsKey(sAdminSocket)) {
                    dctReqInfo.Add(sAdminSocket, new Dictionary<string, WrpRqCB>());
                }
                if (dctReqInfo[sAdminSocket] == null) {
                    dctReqInfo[sAdminSocket] = new Dictionary<string, WrpRqCB>();
                }
                if (dctReqInfo[sAdminSocket].ContainsKey(sRequestId)) {
                    throw new Exception("Duplicate RequestId existis.");
                }
                dctReqInfo[sAdminSocket].Add(sRequestId, oWrpRqCB);
            }
        }

        /// <summary>
        /// Copies the ids under the lock, so the copy cannot race with add or remove.
        /// </summary>
        internal static string[] GetRqIdList(string sAdminSocket)
        {
            try {
                lock (oLckDctRqInfo) {
                    if (dctReqInfo == null) {
                        return null;
                    }
                    if (!dctReqInfo.ContainsKey(sAdminSocket)) {
                        return null;
                    }
                    if (dctReqInfo[sAdminSocket] == null) {
                        return null;
                    }
                    // The keys are copied into an array of exactly the current count.
                    string[] arr = new string[dctReqInfo[sAdminSocket].Keys.Count];
                    dctReqInfo[sAdminSocket].Keys.CopyTo(arr, 0);
                    return arr;
                }
            } catch {
                return null;
            }
        }

        /// <summary>
        /// WrpRqCB.notify calls this after the caller's callback has run. Unknown sockets or ids
        /// are ignored, and any exception is swallowed while the lock is still held.
        /// </summary>
        internal static void RemRqInfo(string sAdminSocket, string sRequestId)
        {
            lock (oLckDctRqInfo) {
                try {
                    if (dctReqInfo == null) {
                        return;
                    }
                    if (!dctReqInfo.ContainsKey(sAdminSocket)) {
                        return;
                    }
                    if (dctReqInfo[sAdminSocket] == null) {
                        return;
                    }
                    if (!dctReqInfo[sAdminSocket].ContainsKey(sRequestId)) {
                        return;
                    }
                    // The holder is closed, which clears its ids, callback and context, before its
                    // entry is removed.
                    dctReqInfo[sAdminSocket][sRequestId].Close();
                    dctReqInfo[sAdminSocket][sRequestId] = null;
                    dctReqInfo[sAdminSocket].Remove(sRequestId);
                } catch { }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Engine status goes through FireStatusCB, so engine messages reach WrapperStatusCB with
        /// "[Wrapper]: " in front of whatever the engine wrote.
        /// </summary>
        private static void oWrpEngine_StatusEvent(string sStatusType, string sStatusMsg)
        {
            Wrapper.FireStatusCB(sStatusType, sStatusMsg);
        }

        /// <summary>
        /// Connection changes are forwarded together with the engine's admin socket name, so a
        /// single CnnStatusCB can tell engines apart.
        /// </summary>
        private static void oWrpEngine_CnnStatusEvent(string sAdminSocket, WrpCnnState oCnnState, string sCnnState)
        {
            Wrapper.FireCnnStatusCB(sAdminSocket, oCnnState, sCnnState);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns the module version.
        /// </summary>
        public static string GetWrpVersion()
        {
            return Wrapper.sVersion;
        }

        /// <summary>
        /// Initializes the wrapper package. This must be called once
        /// after application initialization but before any other methods
        /// are called.
        /// </summary>
        /// <param name="sAppName">Assembly name of the running application.</param>
        /// <param name="sEnvLocBrokAddr">MML_LOC_BROK_ADDR</param>
        /// <param name="sEnvLicSrvrAddr">MML_LIC_SRVR_ADDR</param>
        /// <param name="sEnvDmnSrvrAddr">MML_DMN_SRVR_ADDR</param>
        /// <param name="sEnvDomainName">MML_DOMAIN_NAME</param>
        /// <param name="sEnvLoggerAddr">MML_LOGGER_ADDR</param>
        /// <param name="sEnvLogType">MML_LOG_TYPE</param>
        /// <param name="sEnvLoggerFile">MML_LOGGER_FILE</param>
        /// <param name="sEnvUser">USER</param>
        public static void Initialize(string sAppName,
            string sEnvLocBrokAddr, string sEnvLicSrvrAddr, string sEnvDmnSrvrAddr, string sEnvDomainName, string sEnvLoggerAddr, string sEnvLogType, string sEnvLoggerFile, string sEnvUser,
            string sEnvFilesDir, string sEnvSslCertName, string sEnvSslClntAuthFile, string sEnvSslClntCertFile, string sEnvSslClntKeyFile)
        {
            try {
                Wrapper.FireStatusCB("Info", "Initializing wrapper...");

                // The name is trimmed before use, so " MyApp " resolves MyApp. A null or blank
                // name throws before any state is stored.
                sAppName = (sAppName ?? "").Trim();
                if (sAppName == "") {
                    throw new Exception("Invalid AppName");
                }
                Wrapper.sAppName = sAppName;
                // A failure surfaces as "[Initialize]: [ResolveAppAsm]: Could not resolve assembly
                // ..." when the assembly is not loaded yet.
                Wrapper.oAppAsm = RxCommon.ResolveAppAsm(sAppName);

                // Null becomes an empty string and whitespace is trimmed. An empty optional value
                // later makes SetEnvironment skip that variable.
                Wrapper.sEnvLocBrokAddr = (sEnvLocBrokAddr ?? "").Trim();
                Wrapper.sEnvLicSrvrAddr = (sEnvLicSrvrAddr ?? "").Trim();
                Wrapper.sEnvDmnSrvrAddr = (sEnvDmnSrvrAddr ?? "").Trim();
                Wrapper.sEnvDomainName = (sEnvDomainName ?? "").Trim();
                Wrapper.sEnvLoggerAddr = (sEnvLoggerAddr ?? "").Trim();
                Wrapper.sEnvLogType = (sEnvLogType ?? "").Trim();
                Wrapper.sEnvLoggerFile = (sEnvLoggerFile ?? "").Trim();
                Wrapper.sEnvUser = (sEnvUser ?? "").Trim();
                Wrapper.sEnvFilesDir = (sEnvFilesDir ?? "").Trim();
                Wrapper.sEnvSslCertName = (sEnvSslCertName ?? "").Trim();
                Wrapper.sEnvSslClntAuthFile = (sEnvSslClntAuthFile ?? "").Trim();
                Wrapper.sEnvSslClntCertFile = (sEnvSslClntCertFile ?? "").Trim();
                Wrapper.sEnvSslClntKeyFile = (sEnvSslClntKeyFile ?? "").Trim();

                // Created here, which is why the request-table functions need Initialize to have
                // run.
                Wrapper.oLckDctRqInfo = new Object();
                Wrapper.oLckCurrTicks = new Object();

                Wrapper.FireStatusCB("Output", "Wrapper initialized.");

                // Runs last, after all values are stored. An error here still fails Initialize,
                // but the values above stay set.
                Wrapper.SetEnvironment();
            } catch (Exception ex) { throw new Exception("[Initialize]: " + ex.Message); }
        }

        public static void SetEnvironment()
        {
            try {
                Wrapper.FireStatusCB("Info", "Setting environment...");

                // These eight are always set, even to an empty string. The five below are set only
                // when non-empty, so an empty optional value leaves whatever the environment
                // already holds. Called again, this reapplies the stored values; before Initialize
                // every stored value is empty.
                OMMisc.OMsetEnv("MML_LOC_BROK_ADDR", Wrapper.sEnvLocBrokAddr);
                OMMisc.OMsetEnv("MML_LIC_SRVR_ADDR", Wrapper.sEnvLicSrvrAddr);
                OMMisc.OMsetEnv("MML_DMN_SRVR_ADDR", Wrapper.sEnvDmnSrvrAddr);
                OMMisc.OMsetEnv("MML_DOMAIN_NAME", Wrapper.sEnvDomainName);
                OMMisc.OMsetEnv("MML_LOGGER_ADDR", Wrapper.sEnvLoggerAddr);
                OMMisc.OMsetEnv("MML_LOG_TYPE", Wrapper.sEnvLogType);
                OMMisc.OMsetEnv("MML_LOGGER_FILE", Wrapper.sEnvLoggerFile);
                OMMisc.OMsetEnv("USER", Wrapper.sEnvUser);

                if (Wrapper.sEnvFilesDir != "") {
                    OMMisc.OMsetEnv("MML_FILES_DIR", Wrapper.sEnvFilesDir);
                }
                if (Wrapper.sEnvSslCertName != "") {
                    OMMisc.OMsetEnv("MML_SSL_CERT_NAME", Wrapper.sEnvSslCertName);
                }
                if (Wrapper.sEnvSslClntAuthFile != "") {
                    OMMisc.OMsetEnv("MML_SSL_CLNT_AUTH_FILE", Wrapper.sEnvSslClntAuthFile);
                }
                if (Wrapper.sEnvSslClntCertFile != "") {
                    OMMisc.OMsetEnv("MML_SSL_CLNT_CERT_FILE", Wrapper.sEnvSslClntCertFile);
                }
                if (Wrapper.sEnvSslClntKeyFile != "") {
                    OMMisc.OMsetEnv("MML_SSL_CLNT_KEY_FILE", Wrapper.sEnvSslClntKeyFile);
                }

                Wrapper.FireStatusCB("Output", "Environment set.");
            } catch (Exception ex) { throw new Exception("[SetEnvironment]: " + ex.Message); }
        }

        public static WrpEngine CreateEngine(string sDevice, string sAdminSocket, WrpCnnType oWrpCnnType)
        {
            try {
                sDevice = (sDevice ?? "").Trim();
                if (sDevice == "") {
                    throw new Exception("Invalid Device");
                }

                sAdminSocket = (sAdminSocket ?? "").Trim();
                if (sAdminSocket == "") {
                    throw new Exception("Invalid AdminSocket");
                }

                int iEncoding = 0;
                bool bSecure = false;

                // The connection type maps to the engine's encoding number and secure flag: NORMAL
                // gives 1 and false, COMPRESS 2 and false, SSL 1 and true, COMPSSL 2 and true. Any
                // other value throws before an engine is made.
                switch (oWrpCnnType) {
                    case WrpCnnType.NORMAL:
                        {
                            iEncoding = 1;
                            bSecure = false;
                            break;
                        }
                    case WrpCnnType.COMPRESS:
                        {
                            iEncoding = 2;
                            bSecure = false;
                            break;
                        }
                    case WrpCnnType.SSL:
                        {
                            iEncoding = 1;
                            bSecure = true;
                            break;
                        }
                    case WrpCnnType.COMPSSL:
                        {
                            iEncoding = 2;
                            bSecure = true;
                            break;
                        }
                    default :
                        {
                            throw new Exception("Invalid DDType.");
                        }
                }
                if (Wrapper.dctWrpEngine == null) {
                    Wrapper.dctWrpEngine = new Dictionary<string, WrpEngine>();
                }
                // There is one engine per trimmed admin socket name. The check runs before
                // construction, so a duplicate builds nothing.
                if (Wrapper.dctWrpEngine.ContainsKey(sAdminSocket)) {
                    throw new Exception("Duplicate admin socket.");
                }

                Wrapper.FireStatusCB("Info", "Creating engine [" + sAdminSocket + "; Encoding: " + iEncoding + "; Secure: " + bSecure + "]...");

                // Handlers are attached before Initialize, so any status the engine raises while
                // starting reaches the Wrapper callbacks. The engine enters the table only after
                // Initialize returns, so an engine that fails to start is not reachable through
                // GetEngine.
                WrpEngine oWrpEngine = new WrpEngine(sDevice, sAdminSocket, iEncoding, bSecure, Wrapper.sEnvSslCertName);
                oWrpEngine.StatusEvent += new WrpEngine.StatusHandler(oWrpEngine_StatusEvent);
                oWrpEngine.CnnStatusEvent += new WrpEngine.CnnStatusHandler(oWrpEngine_CnnStatusEvent);
                oWrpEngine.Initialize();
                Wrapper.dctWrpEngine.Add(sAdminSocket, oWrpEngine);

                Wrapper.FireStatusCB("Output", "Created engine [" + sAdminSocket + "; Encoding: " + iEncoding + "; Secure: " + bSecure + "].");
                return oWrpEngine;
            } catch (Exception ex) { throw new Exception("[CreateEngine]: " + ex.Message); }
        }

        /// <summary>
        /// Returns null for an unknown socket or before any engine exists. The name is not trimmed
        /// here, so it must match the trimmed name that CreateEngine stored.
        /// </summary>
        public static WrpEngine GetEngine(string sAdminSocket)
        {
            try {
                if (Wrapper.dctWrpEngine == null) {
                    return null;
                }
                if (!Wrapper.dctWrpEngine.ContainsKey(sAdminSocket)) {
                    return null;
                }
                return Wrapper.dctWrpEngine[sAdminSocket];
            } catch (Exception ex) { throw new Exception("[GetEngine]: " + ex.Message); }
        }

        /// <summary>
        /// Returns a snapshot copy of the socket names, or null before the first CreateEngine or
        /// after Close.
        /// </summary>
        public static string[] GetEngineSockNames()
        {
            try {
                if (Wrapper.dctWrpEngine == null) {
                    return null;
                }
                string[] arr = new string[Wrapper.dctWrpEngine.Keys.Count];
                Wrapper.dctWrpEngine.Keys.CopyTo(arr, 0);
                return arr;
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Closes the engine and detaches both Wrapper handlers but leaves its entry in
        /// dctWrpEngine; Close removes the entries after calling this. An unknown socket or a
        /// failing Close is swallowed, so this never throws.
        /// </summary>
        public static void CloseEngine(string sAdminSocket)
        {
            try {
                WrpEngine oWrpEngine = Wrapper.dctWrpEngine[sAdminSocket];
                oWrpEngine.Close();
                oWrpEngine.CnnStatusEvent -= new WrpEngine.CnnStatusHandler(oWrpEngine_CnnStatusEvent);
                oWrpEngine.StatusEvent -= new WrpEngine.StatusHandler(oWrpEngine_StatusEvent);
                oWrpEngine = null;
            } catch { }
        }

        public static void Close()
        {
            try {
                // Keys are copied first because the loop removes entries; with no engine (none
                // made yet, or a second Close) there is nothing to copy and the rest still runs.
                string[] arr = new string[Wrapper.dctWrpEngine == null ? 0 : Wrapper.dctWrpEngine.Keys.Count];
                if (arr.Length > 0) Wrapper.dctWrpEngine.Keys.CopyTo(arr, 0);
                foreach (string sAdminSocket in arr) {
                    Wrapper.CloseEngine(sAdminSocket);
                    // The entry is removed only after the engine is closed, so CloseEngine can
                    // still find it by name.
                    Wrapper.dctWrpEngine[sAdminSocket] = null;
                    Wrapper.dctWrpEngine.Remove(sAdminSocket);
                }
                // Once the assembly is cleared, pages cannot be registered again until Initialize
                // runs. The request and service tables are dropped without calling anything on
                // their entries.
                Wrapper.oAppAsm = null;
                if (Wrapper.dctReqInfo != null) {
                    Wrapper.dctReqInfo.Clear();
                    Wrapper.dctReqInfo = null;
                }
                if (Wrapper.dctRegSrvc != null) {
                    Wrapper.dctRegSrvc.Clear();
                    Wrapper.dctRegSrvc = null;
                }
                if (Wrapper.dctWrpEngine != null) {
                    Wrapper.dctWrpEngine.Clear();
                    Wrapper.dctWrpEngine = null;
                }
                // Any exception in the teardown is swallowed, so this status is skipped when an
                // earlier step fails.
                Wrapper.FireStatusCB("Info", "Closed.");
            } catch { }
        }
        #endregion
    }
} // end namespace

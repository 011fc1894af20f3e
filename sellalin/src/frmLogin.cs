/*
 * Logs a user in through a request engine and reports each step both in a colored log box and
 * through StatusEvent. The id and password go out as "om_login", and the reply arrives in
 * oLoginCB_CBEvent. An "Ans2FA" reply fills the two-question panel, and the answers go out as
 * "om_verify_answer_and_login" to the same handler. An "OK" reply queues "om_get_user_info", and
 * only that reply's OK sets CGeneral.bLoginSuccess to true. The log and question helpers check
 * InvokeRequired, so replies may arrive off the UI thread, and auto-login on Shown follows the
 * same path with stored credentials.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using OmneWrapDotNet;

namespace sellalin
{
    public partial class frmLogin : Form
    {
        internal delegate void StatusHandler(string sEvtType, string sEvtMsg);
        /// <summary>
        /// Starts with an empty handler so raising it with no subscriber is safe; unlike frmDBPwd,
        /// the type and message are passed as two strings.
        /// </summary>
        internal event StatusHandler StatusEvent = (sEvtType, sEvtMsg) => { };

        string sLogWindowTag = "[Login window]: ";

        // message tags used in the requests
        private const ushort TAG_LOGON_ID = 31003;
        private const ushort TAG_LOGON_PASSWORD = 30004;
        private const ushort TAG_PROG_VERSION = 31803;
        private const ushort TAG_PROG_NAME = 54255;
        private const ushort TAG_THIRD_PARTY_ID = 63212;
        /// <summary>
        /// TAG_VERIFY_ANSWER is added twice in the 2FA request, once for each answer.
        /// </summary>
        private const ushort TAG_VERIFY_ANSWER = 43436;

        /// <summary>
        /// These are assigned only in frmLogin_Shown; until then they hold the default empty Color.
        /// </summary>
        private Color clrInfo;
        private Color clrOutput;
        private Color clrError;

        /// <summary>
        /// A new callback object is created for every request, and the handlers detach from it and
        /// null the field once a known reply type arrives.
        /// </summary>
        private LoginCB oLoginCB;
        private GetUserInfoCB oGetUserInfoCB;

        /// <summary>
        /// Used only to re-call the matching method on the UI thread through Invoke.
        /// </summary>
        private delegate void dgtLogToRTB(string sMsg, Color oColor);
        private delegate void dgtClearRTB();
        private delegate void dgtShow2FAQns(string[] saEvtMsg);

        #region private methods  

        /// <summary>
        /// append log messages to the log window (rich text box) in a special color.
        /// </summary>
        private void LogToRTB(string sMsg, Color oColor)
        {
            // Called from a non-UI thread, the method re-runs itself synchronously on the UI
            // thread and returns, so the rich text box is only touched from the thread that owns
            // it.
            if (InvokeRequired)
            {
                Invoke(new dgtLogToRTB(LogToRTB), new object[] { sMsg, oColor });
                return;
            }

            txtStatusLogs.Focus();
            // Putting a zero-length selection at the end makes SelectionColor apply only to the
            // text appended next, leaving earlier lines their own colors.
            txtStatusLogs.SelectionStart = txtStatusLogs.TextLength;
            txtStatusLogs.SelectionLength = 0;
            txtStatusLogs.SelectionColor = oColor; //set the color  
            txtStatusLogs.AppendText("[" + String.Format("{0:yyyyMMdd.HHmmss.fff}", DateTime.Now) + "]: " + sMsg + Environment.NewLine);
        }

        private void ClearRTB()
        {
            if (InvokeRequired)
            {
                // Same thread marshaling as LogToRTB.
                Invoke(new dgtClearRTB(ClearRTB));
                return;
            }
            txtStatusLogs.Clear();
        }

        private void SendLoginRqst(string sLoginId, string sPass)
        {
            try
            {
                LogToRTB("Validating login...", clrInfo);
                StatusEvent("Info", "Validating login...");

                // Kept so that the OK branch of oLoginCB_CBEvent can send the user-info request
                // for this id.
                CGeneral.sLoginId = sLoginId;
                // Reset so that a success from an earlier login does not stay set while this
                // request is pending.
                CGeneral.bLoginSuccess = false;

                oLoginCB = new LoginCB();
                // The handler is attached before AddRq queues the request, so it is already in
                // place when the reply arrives.
                oLoginCB.CBEvent += oLoginCB_CBEvent;

                string sReqAct = "om_login";
                WrpMsg oRqstMsg = new WrpRequest(sReqAct).GetRqMsg();
                oRqstMsg.MsgAddDataString(TAG_LOGON_ID, sLoginId);
                oRqstMsg.MsgAddDataString(TAG_LOGON_PASSWORD, sPass);
                oRqstMsg.MsgAddDataString(TAG_PROG_VERSION, "1.9.0.0"); // Version of the client making this request.
                oRqstMsg.MsgAddDataString(TAG_PROG_NAME, "sellalin"); // Client making this request.
                oRqstMsg.MsgAddDataString(TAG_THIRD_PARTY_ID, "NP");
                EngORD.oEngine.AddRq(oRqstMsg, oLoginCB, null);

                // Only the login id is logged; the password is not.
                string sLogMsg = "Request sent: " + sReqAct + " (LoginId: " + sLoginId + ")";
                LogToRTB(sLogMsg, clrInfo);
                StatusEvent("Info", sLogWindowTag + sLogMsg);

            }
            catch (Exception ex)
            {
                LogToRTB("Exception: " + ex.Message, clrError);
                StatusEvent("Exception", sLogWindowTag + "[SendLoginRqst]: " + ex.Message);
            }
        }

        /// <summary>
        /// Expects at least five elements and throws IndexOutOfRangeException on a shorter array.
        /// </summary>
        private void Show2FAQns(string[] saEvtMsg)
        {
            //saEvtMsg[0] = Event Type [Ans2FA, OK, Exception]
            //saEvtMsg[1] = Question 1,
            //saEvtMsg[2] = Question 2,
            //saEvtMsg[3] = answer index for question 1
            //saEvtMsg[4] = answer index for question 2
            if (InvokeRequired)
            {
                Invoke(new dgtShow2FAQns(Show2FAQns), new object[] { saEvtMsg });
                return;
            }

            lblQn1.Text = saEvtMsg[1]; // TAG_MSG_2FA_QUESTION_1
            lblQn2.Text = saEvtMsg[2]; // TAG_MSG_2FA_QUESTION_2
            // The index labels are hidden; they only carry the answer indexes from the reply to
            // cmdSubmitAnswers_Click.
            lbl2FAIdx1.Text = saEvtMsg[3]; // TAG_MSG_2FA_INDEX_1
            lbl2FAIdx2.Text = saEvtMsg[4]; // TAG_MSG_2FA_INDEX_2

            // Clears the answers from any earlier round of questions.
            txtAns1.Text = "";
            txtAns2.Text = "";

            LogToRTB("Please answer the 2FA questions.", clrInfo);
            // Comes after LogToRTB because LogToRTB moves focus to the log box.
            txtAns1.Focus();
        }

        void PerformLogin()
        {
            // Credentials are saved before the request is sent, whatever the login result turns
            // out to be.
            if (chkSaveAutoLogin.Checked)
            {
                ConfigSettings.WriteSetting("LOGIN_ID", txtLoginId.Text);
                ConfigSettings.WriteSetting("LOGIN_PASSWORD", CGeneral.EncryptStr(txtPassword.Text));

                LogToRTB("Auto-login credentials saved.", clrInfo);
                StatusEvent("Info", sLogWindowTag + "Auto-login credentials saved.");
            }

            SendLoginRqst(txtLoginId.Text, txtPassword.Text);
        }

        private void Submit2FAAns(string sLoginId, string sAnswer1, string sAnswer2, string sIndex1, string sIndex2)
        {
            try
            {
                LogToRTB("Submitting 2FA answers...", clrInfo);
                StatusEvent("Info", "Submitting 2FA answers...");

                // Login is not yet complete after the answers are accepted; the flag only becomes
                // true after the user-info reply.
                CGeneral.bLoginSuccess = false;

                oLoginCB = new LoginCB();
                oLoginCB.CBEvent += oLoginCB_CBEvent;

                string sReqAct = "om_verify_answer_and_login";
                WrpMsg oRqstMsg = new WrpRequest(sReqAct).GetRqMsg();

                // The index and the answer are joined by one space, so index "2" with answer "red"
                // gives "2 red".
                string sAnswer1Msg = sIndex1 + " " + sAnswer1; // answer index 1 + answer 1
                string sAnswer2Msg = sIndex2 + " " + sAnswer2; // answer index 2 + answer 2

                oRqstMsg.MsgAddDataString(TAG_LOGON_ID, sLoginId);
                // Answer 1 is added before answer 2, and both use the same tag.
                oRqstMsg.MsgAddDataString(TAG_VERIFY_ANSWER, sAnswer1Msg);
                oRqstMsg.MsgAddDataString(TAG_VERIFY_ANSWER, sAnswer2Msg);
                oRqstMsg.MsgAddDataString(TAG_PROG_VERSION, "1.9.0.0"); // Version of the client making this request.
                oRqstMsg.MsgAddDataString(TAG_PROG_NAME, "sellalin"); // Client making this request.
                oRqstMsg.MsgAddDataString(TAG_THIRD_PARTY_ID, "NP");
                EngORD.oEngine.AddRq(oRqstMsg, oLoginCB, null);

                string sLogMsg = "Request sent: " + sReqAct + " (LoginId: " + sLoginId + ")";
                LogToRTB(sLogMsg, clrInfo);
                StatusEvent("Info", sLogWindowTag + sLogMsg);

            }
            catch (Exception ex)
            {
                LogToRTB("Exception: " + ex.Message, clrError);
                StatusEvent("Exception", sLogWindowTag + "[Submit2FAAns]: " + ex.Message);
            }
        }

        private void SendGetUserInfoRqst(string sLoginId)
        {
            try
            {
                LogToRTB("Getting User Info...", clrInfo);
                StatusEvent("Info", sLogWindowTag + "Getting User Info...");

                // Stays false until oGetUserInfoCB_CBEvent receives OK.
                CGeneral.bLoginSuccess = false;

                oGetUserInfoCB = new GetUserInfoCB();
                // Records this form's type name, "frmLogin", in the callback.
                oGetUserInfoCB.sCalledFrom = GetType().Name;
                oGetUserInfoCB.CBEvent += oGetUserInfoCB_CBEvent;

                string sReqAct = "om_get_user_info";
                WrpMsg oRqstMsg = new WrpRequest(sReqAct).GetRqMsg();

                oRqstMsg.MsgAddDataString(TAG_LOGON_ID, sLoginId);
                // This request is queued on EngREQ, while the login and 2FA requests go to EngORD.
                EngREQ.oEngine.AddRq(oRqstMsg, oGetUserInfoCB, null);

                string sLogMsg = "Request sent: " + sReqAct + " (LoginId: " + sLoginId + ")";
                LogToRTB(sLogMsg, clrInfo);
                StatusEvent("Info", sLogWindowTag + sLogMsg);

            }
            catch (Exception ex)
            {
                LogToRTB("[SendGetUserInfoRqst]: " + ex.Message, clrError);
                StatusEvent("Exception", sLogWindowTag + "[SendGetUserInfoRqst]: " + ex.Message);
            }
        }

        #endregion

        #region misc form stuff
        public frmLogin()
        {
            InitializeComponent();

            Shown += frmLogin_Shown;
            FormClosing += frmLogin_FormClosing;
        }

        private void frmLogin_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Any exception while clearing is ignored, so closing goes on.
                ClearRTB();
            }
            catch { }
        }

        private void frmLogin_Shown(object sender, EventArgs e)
        {
            Cursor = Cursors.AppStarting;

            try
            {
                // The colors are set before the first LogToRTB call so that log lines get these
                // colors.
                clrInfo = Color.Silver;
                clrOutput = Color.LimeGreen;
                clrError = Color.SandyBrown;

                ClearRTB();

                // Both stored values must be non-empty; with only a stored id, the user is asked
                // to log in by hand.
                if (CGeneral.sAutoLoginId != "" && CGeneral.sAutoLoginPwd != "")
                {
                    LogToRTB("Attempting auto-login...", clrInfo);
                    StatusEvent("Info", sLogWindowTag + "Attempting auto-login...");

                    txtLoginId.Text = CGeneral.sAutoLoginId;
                    txtPassword.Text = CGeneral.DecryptStr(CGeneral.sAutoLoginPwd);
                    // Unchecked so that PerformLogin does not write the same credentials back to
                    // the settings.
                    chkSaveAutoLogin.Checked = false;

                    PerformLogin();
                }
                else // need to ask user for login...
                {
                    LogToRTB("Please login...", clrInfo);
                    StatusEvent("Info", sLogWindowTag + "Waiting for login...");

                    txtLoginId.Focus();
                }
            }
            catch (Exception ex)
            {
                LogToRTB("Exception: " + ex.Message, clrError);
                StatusEvent("InitException", sLogWindowTag + "Failed to show Login Window: " + ex.Message);
            }

            // Runs as soon as the request is queued; the login result comes later through the
            // callback.
            Cursor = Cursors.Default;
        }
        #endregion

        #region RECV login callbacks
        /// <summary>
        /// Each known reply type detaches the handler and drops the callback object, so that object
        /// can deliver only one such reply; an unknown type leaves the handler attached.
        /// </summary>
        private void oLoginCB_CBEvent(string[] saEvtMsg)
        {
            //saEvtMsg[0] = Event Type [Ans2FA, OK, Exception]
            //saEvtMsg[1] = Question 1 (or the failure message),
            //saEvtMsg[2] = Question 2,
            //saEvtMsg[3] = answer index for question 1
            //saEvtMsg[4] = answer index for question 2
            switch (saEvtMsg[0])
            {
                case "Ans2FA":
                    {
                        // Detached before the questions are shown, because Submit2FAAns wires up a
                        // new LoginCB for the answers.
                        oLoginCB.CBEvent -= oLoginCB_CBEvent;
                        oLoginCB = null;

                        CGeneral.bLoginSuccess = false;
                        StatusEvent("Info", sLogWindowTag + "Waiting for user to submit 2FA answers...");
                        Show2FAQns(saEvtMsg);
                        break;
                    }
                case "Exception":
                    {
                        oLoginCB.CBEvent -= oLoginCB_CBEvent;
                        oLoginCB = null;

                        CGeneral.bLoginSuccess = false;

                        // For this event type, saEvtMsg[1] holds the failure text instead of a
                        // question.
                        LogToRTB("Login failed: " + saEvtMsg[1], clrError);
                        StatusEvent("Exception", sLogWindowTag + "Login failed: " + saEvtMsg[1]);
                        break;
                    }
                case "OK":
                    {
                        oLoginCB.CBEvent -= oLoginCB_CBEvent;
                        oLoginCB = null;

                        // The OK reply only completes this step; the flag waits for the user-info
                        // reply.
                        CGeneral.bLoginSuccess = false; // NOT YET!
                        // SendLoginRqst sets CGeneral.sLoginId and Submit2FAAns does not change
                        // it, so after 2FA this is still the id from the first request.
                        SendGetUserInfoRqst(CGeneral.sLoginId); // Get user User Info.
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// This is the only place where CGeneral.bLoginSuccess is set to true.
        /// </summary>
        private void oGetUserInfoCB_CBEvent(string sEvtType, string sEvtMsg)
        {
            switch (sEvtType)
            {
                case "Exception":
                    {
                        oGetUserInfoCB.CBEvent -= oGetUserInfoCB_CBEvent;
                        oGetUserInfoCB = null;

                        CGeneral.bLoginSuccess = false;

                        LogToRTB("Login failed: " + sEvtMsg, clrError);
                        StatusEvent("Exception", sLogWindowTag + "Login failed: " + sEvtMsg);
                        break;
                    }
                case "OK":
                    {
                        oGetUserInfoCB.CBEvent -= oGetUserInfoCB_CBEvent;
                        oGetUserInfoCB = null;
                        // The flag is set before StatusEvent, so subscribers that read it while
                        // handling "OK" see true.
                        CGeneral.bLoginSuccess = true;

                        StatusEvent("OK", sLogWindowTag + "Login success.");

                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        #endregion

        #region button events
        /// <summary>
        /// user clicked OK button, everything is done here!
        /// </summary>
        private void cmdOk_Click(object sender, EventArgs e)
        {
            PerformLogin();
        }

        private void cmdSubmitAnswers_Click(object sender, EventArgs e)
        {
            // The answers are paired with the hidden index labels that Show2FAQns filled in.
            Submit2FAAns(txtLoginId.Text, txtAns1.Text, txtAns2.Text, lbl2FAIdx1.Text, lbl2FAIdx2.Text);
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // Cancel has its own "Cancelled" event type, unlike frmDBPwd, where cancel is reported
            // as "Exception".
            StatusEvent("Cancelled", sLogWindowTag + "User cancelled login");
        }
        #endregion
    }
}

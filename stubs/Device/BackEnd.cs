// Stand-in for the trading back-end behind the device, written for this project: it answers
// login, 2FA, user info and recon from its users and trades files and from the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using com.omnesys.omne.om;

namespace Device
{
    internal class BackEnd
    {
        private const int F_CODE = 32766, F_LOGIN_ID = 31003, F_PASSWORD = 30004, F_ANSWER = 43436,
            F_QUESTION = 48104, F_QUESTION_INDEX = 53005, F_USER_TYPE = 54036, F_BROKER = 64056,
            F_SEGMENT = 63001, F_LOCATION = 64027, F_STAMP = 54026, F_MSG_TYPE = 20008, F_SIDE = 12003;
        private const string RECON = "start_trade_reconciliation_adapter_ncx_fo_";

        // LOGIN_ID|PASSWORD|USER_TYPE|BROKER|LOCATION_ID[|QUESTION_1|INDEX_1|ANSWER_1|QUESTION_2|INDEX_2|ANSWER_2]
        private readonly List<string[]> lstUsers = new List<string[]>();
        private readonly List<OMNM> lstTrades = new List<OMNM>();

        internal BackEnd(string sUsersFile, string sTradesFile)
        {
            foreach (string sLine in DataLines(sUsersFile)) {
                lstUsers.Add(sLine.Split('|'));
            }
            foreach (string sLine in DataLines(sTradesFile)) {
                AddTrade(sLine);
            }
        }

        private static IEnumerable<string> DataLines(string sFile)
        {
            foreach (string sLine in File.ReadAllLines(sFile)) {
                if (sLine.Trim() != "" && !sLine.StartsWith("#")) {
                    yield return sLine.Trim();
                }
            }
        }

        internal static void Add(OMNM oNM, int iKey, string sVal)
        {
            oNM.OMaddData(iKey, Encoding.UTF8.GetBytes(sVal));
        }

        /// <summary>
        /// Takes a trade in the trades file's form (field=value pairs joined by '|') and keeps it
        /// for later recons.
        /// </summary>
        internal OMNM AddTrade(string sLine)
        {
            OMNM oTrade = new OMNM();
            foreach (string sPair in sLine.Split('|')) {
                int iEq = sPair.IndexOf('=');
                Add(oTrade, int.Parse(sPair.Substring(0, iEq).Trim()), sPair.Substring(iEq + 1).Trim());
            }
            lock (lstTrades) {
                lstTrades.Add(oTrade);
            }
            return oTrade;
        }

        private string[] FindUser(OMNM oRq)
        {
            string sLoginId = oRq.OMgetDataString(F_LOGIN_ID, 0);
            return lstUsers.Find(u => u[0] == sLoginId);
        }

        private static void Fail(OMNM oCodeMsg, string sCode, string sText)
        {
            Add(oCodeMsg, F_CODE, sCode);
            Add(oCodeMsg, F_CODE, sText);
        }

        /// <summary>
        /// Answers a back-end service into the code message, reply messages and broadcasts; false
        /// when the service is not one of the back-end's.
        /// </summary>
        internal bool Answer(string sSrvc, OMNM oRq, OMNM oCodeMsg, List<OMNM> lstRpMsgs, List<OMNM> lstBcasts)
        {
            string[] saUser = FindUser(oRq);
            if (sSrvc == "om_login") {
                if (saUser == null || saUser[1] != oRq.OMgetDataString(F_PASSWORD, 0)) {
                    Fail(oCodeMsg, "1001", "Invalid login id or password.");
                } else if (saUser.Length >= 11) {
                    Add(oCodeMsg, F_CODE, "1753");
                    Add(oCodeMsg, F_QUESTION, saUser[5]);
                    Add(oCodeMsg, F_QUESTION, saUser[8]);
                    Add(oCodeMsg, F_QUESTION_INDEX, saUser[6]);
                    Add(oCodeMsg, F_QUESTION_INDEX, saUser[9]);
                }
            } else if (sSrvc == "om_verify_answer_and_login") {
                List<string> lstAnswers = new List<string>();
                for (int i = 0; i < oRq.OMgetFieldCount(F_ANSWER); i++) {
                    lstAnswers.Add(oRq.OMgetDataString(F_ANSWER, i));
                }
                if (saUser == null || saUser.Length < 11 || lstAnswers.Count != 2
                    || !lstAnswers.Contains(saUser[6] + " " + saUser[7]) || !lstAnswers.Contains(saUser[9] + " " + saUser[10])) {
                    Fail(oCodeMsg, "1002", "Wrong answers to the 2FA questions.");
                }
            } else if (sSrvc == "om_get_user_info") {
                if (saUser == null) {
                    Fail(oCodeMsg, "1003", "Unknown user.");
                } else {
                    OMNM oUser = new OMNM();
                    Add(oUser, F_USER_TYPE, saUser[2]);
                    Add(oUser, F_BROKER, saUser[3]);
                    OMNM oLocation = new OMNM();
                    Add(oLocation, F_SEGMENT, "ncx_fo");
                    Add(oLocation, F_LOCATION, saUser[4]);
                    lstRpMsgs.Add(oUser);
                    lstRpMsgs.Add(oLocation);
                }
            } else if (sSrvc.StartsWith(RECON)) {
                Recon(sSrvc.Substring(RECON.Length), oRq.OMgetDataString(F_STAMP, 0), lstBcasts);
            } else {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A recon header, the broker's trades stamped after the given stamp (all for an empty
        /// one), and a recon trailer.
        /// </summary>
        private void Recon(string sBroker, string sStamp, List<OMNM> lstBcasts)
        {
            long lAfter = sStamp == "" ? long.MinValue : long.Parse(sStamp);
            lstBcasts.Add(ReconMark("recon header", sBroker));
            lock (lstTrades) {
                lstBcasts.AddRange(lstTrades.FindAll(t => t.OMgetDataString(F_BROKER, 0) == sBroker
                    && long.Parse(t.OMgetDataString(F_STAMP, 0)) > lAfter));
            }
            lstBcasts.Add(ReconMark("recon trailer", sBroker));
        }

        private static OMNM ReconMark(string sMsgType, string sBroker)
        {
            OMNM oMark = new OMNM();
            Add(oMark, F_MSG_TYPE, sMsgType);
            Add(oMark, F_SIDE, "B");
            Add(oMark, F_BROKER, sBroker);
            return oMark;
        }
    }
}

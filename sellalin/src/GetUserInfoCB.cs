/*
 * Handles a reply by scanning its messages for two values, storing them in shared CGeneral fields,
 * and raising CBEvent with "OK" once both are found. Scanning only happens when sCalledFrom equals
 * "frmLogin", so the caller must set that field before the reply arrives. A non-empty code message
 * on the first reply, or any exception, is reported as an "Exception" event prefixed with the
 * class and method name. If either value never appears, no event is raised.
 */
using System;
using System.Collections.Generic;

using OmneWrapDotNet;

namespace sellalin
{
    class GetUserInfoCB : IWrpRqCB
    {
        internal delegate void CBHandler(string sEvtType, string sEvtMsg);
        /// <summary>
        /// Starting with an empty delegate gives Invoke a target even when nobody has subscribed.
        /// </summary>
        internal event CBHandler CBEvent = delegate(string sEvtType, string sEvtMsg) { };
        internal string sCalledFrom;
        public void Notify(WrpRequest oRq, WrpMsg oMsg, Object oContext)
        {
            try
            {
                if (oRq.GetRpCount() > 0)
                {
                    string sRpCodeMessage = CGeneral.GetCodeMsgString(oRq.GetRp(0).GetRpCodeMsg());
                    if (sRpCodeMessage != "")
                    {
                        throw new Exception(sRpCodeMessage);
                    }
                    bool bUserTypeReceived = false, bLoginLocationReceived = false;
                    List<WrpMsg> oRpMsgs = oRq.GetRp(0).GetRpMsgs();
                    foreach (WrpMsg oThisRpMsg in oRpMsgs)
                    {
                        if (sCalledFrom == "frmLogin")
                        {
                            // A message with no 63001 entries is treated as the user-type message,
                            // and the first one with a non-blank 54036 value wins.
                            if (!bUserTypeReceived && oThisRpMsg.MsgGetDataCount(63001) == 0)
                            {
                                if ((oThisRpMsg.MsgGetDataString(54036, 0) ?? "").Trim() != "")
                                {
                                    CGeneral.sUserType = (oThisRpMsg.MsgGetDataString(54036, 0) ?? "").Trim();
                                    CGeneral.sLoginBroker = (oThisRpMsg.MsgGetDataString(64056, 0) ?? "").Trim();
                                    bUserTypeReceived = true;
                                }
                            }
                            // A message with exactly one 63001 entry counts only if that entry is
                            // "ncx_fo". For example, a 64027 value of " L1 " stores "L1".
                            if (!bLoginLocationReceived && oThisRpMsg.MsgGetDataCount(63001) == 1)
                            {
                                if ((oThisRpMsg.MsgGetDataString(63001, 0) ?? "").Trim() == "ncx_fo")
                                {
                                    CGeneral.sLoginLocationId = (oThisRpMsg.MsgGetDataString(64027, 0) ?? "").Trim();
                                    bLoginLocationReceived = true;
                                }
                            }
                        }
                        // Checked after every message so the loop stops as soon as both values are
                        // set.
                        if (bUserTypeReceived & bLoginLocationReceived)
                        {
                            CBEvent.Invoke("OK", "OK");
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CBEvent.Invoke("Exception", "[" + this.GetType().Name + ".Notify]: " + ex.Message);
            }
        }
    }
}

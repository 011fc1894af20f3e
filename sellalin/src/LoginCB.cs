/*
 * Turns a login reply's return code into a single CBEvent call carrying a five-element array: an
 * event type followed by four strings. An empty code means success, and "1753" forwards the 2FA
 * question data. "1755", or any other code that has message text, becomes an "Exception" event
 * through the catch block.
 */
using System;

using OmneWrapDotNet;

namespace sellalin
{
    class LoginCB : IWrpRqCB
    {
        internal delegate void CBHandler(string[] saEvtMsg);
        internal event CBHandler CBEvent = delegate(string[] saEvtMsg) { };
        public void Notify(WrpRequest oRq, WrpMsg oMsg, Object oContext)
        {
            try
            {
                if (oRq.GetRpCount() > 0)
                {
                    WrpMsg oRpCMsg = oRq.GetRp(0).GetRpCodeMsg();
                    string sReturnCode = (oRpCMsg.MsgGetDataString(CGeneral.MNM_RESPONSE_CODE, 0) ?? "").Trim();
                    string sRpCodeMessage = "";
                    if (sReturnCode != "")
                    {
                        //1753 - 2FA must answer questions.
                        if (sReturnCode == "1753")
                        {
                            // Passes the values at indices 0 and 1 of 48104 and then of 53005,
                            // each trimmed, with null read as empty.
                            CBEvent.Invoke(new string[] { "Ans2FA", (oRpCMsg.MsgGetDataString(48104, 0) ?? "").Trim(), (oRpCMsg.MsgGetDataString(48104, 1) ?? "").Trim(), (oRpCMsg.MsgGetDataString(53005, 0) ?? "").Trim(), (oRpCMsg.MsgGetDataString(53005, 1) ?? "").Trim() });
                        }
                        else if (sReturnCode == "1755")
                        {
                            throw new Exception("User enabled for 2FA, but questions not registered.");
                        }
                        else
                        {
                            // If this code has no message text, no event is raised for the reply.
                            sRpCodeMessage = CGeneral.GetCodeMsgString(oRpCMsg);
                            if (sRpCodeMessage != "")
                            {
                                throw new Exception(sRpCodeMessage);
                            }
                        }
                    }
                    else
                    {
                        // The three empty strings keep the array at five elements, so handlers can
                        // index it the same way for every event type.
                        CBEvent.Invoke(new string[] { "OK", "OK", "", "", "" });
                    }
                }
            }
            catch (Exception ex)
            {
                CBEvent.Invoke(new string[] { "Exception", ex.Message, "", "", "" });
            }
        }
    }
}

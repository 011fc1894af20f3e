/*
 * Checks a registration reply and raises CBEvent once for every message in it. A message with a
 * non-blank 21215 value gives "OK" with "NLM_OK"; otherwise it gives "NOT_OK" with the trimmed
 * 20008 text. A non-empty code message or any exception raises one "Exception" event and stops the
 * remaining messages.
 */
using System;
using System.Collections.Generic;

using OmneWrapDotNet;

namespace sellalin
{
    class NLMRegCB : IWrpRqCB
    {
        internal delegate void CBHandler(string[] saEvtMsg);
        internal event CBHandler CBEvent = delegate (string[] saEvtMsg) { };

        public void Notify(WrpRequest oRq, WrpMsg oMsg, Object oContext)
        {
            try
            {
                int iRq = oRq.GetRpCount();
                // Only a request with exactly one reply is examined, so a count of zero or more
                // than one raises no event.
                if (iRq > 0 && iRq == 1)
                {
                    string sRpCodeMessage = CGeneral.GetCodeMsgString(oRq.GetRp(0).GetRpCodeMsg());
                    if (sRpCodeMessage != "")
                    {
                        throw new Exception(sRpCodeMessage);
                    }

                    List<WrpMsg> oRpMsgs = oRq.GetRp(0).GetRpMsgs();

                    foreach (WrpMsg oThisRpMsg in oRpMsgs)
                    {
                        if ((oThisRpMsg.MsgGetDataString(21215, 0) ?? "").Trim() != "")
                        {
                            CBEvent.Invoke(new string[] { "OK", "NLM_OK" });
                        }
                        else
                        {
                            CBEvent.Invoke(new string[] { "NOT_OK", (oThisRpMsg.MsgGetDataString(20008, 0) ?? "").Trim() });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CBEvent.Invoke(new string[] { "Exception", "[" + this.GetType().Name + ".Notify]: " + ex.Message });
            }
        }
    }
}

using System;
using System.Linq;
using OmneWrapDotNet;
namespace sellalin
{
    /// <summary>
    /// Purpose: Contains the content which will get executed when reponse from the server has arrived for command TrdReconAdptrNcxFo.
    /// </summary>
    public class TrdReconAdptrNcxFoCB : IWrpRqCB
    {
        internal delegate void CBHandler(TrdReconAdptrNcxFoCB oCB, string sEvtType, string sEvtMsg);
        internal event CBHandler CBEvent = delegate (TrdReconAdptrNcxFoCB oCB, string sEvtType, string sEvtMsg) { };
        /// <summary>
        /// The request is asynchronous, so success only means it was sent. Any code message is
        /// reported as "Error".
        /// </summary>
        public void Notify(WrpRequest oRq, WrpMsg oMsg, Object oContext)
        {
            try
            {
                // With no reply parts present, the caller gets no event.
                if (oRq.GetRpCount() > 0)
                {
                    string sRpCodeMessage = CGeneral.GetCodeMsgString(oRq.GetRp(0).GetRpCodeMsg());
                    if (sRpCodeMessage != "")
                    {
                        throw new Exception(sRpCodeMessage);
                    }
                    else
                    {
                        // It is Asynchronous request hence ignoring the the response of the notify.
                        CBEvent.Invoke(this, "Output", "[TrdReconAdptrNcxFoCB]: Request Sent");
                    }
                }
            }
            catch (Exception ex)
            {
                CBEvent.Invoke(this, "Error", "[TrdReconAdptrNcxFoCB]: " + ex.Message);
            }
        }
    }
}

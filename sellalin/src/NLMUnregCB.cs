/*
 * Raises "NLM_UNREG_OK" for any reply without reading its content. An exception in the try,
 * including one thrown by a handler, is swallowed.
 */
using System;

using OmneWrapDotNet;

namespace sellalin
{
    class NLMUnregCB : IWrpRqCB
    {
        internal delegate void CBHandler(string[] saEvtMsg);
        internal event CBHandler CBEvent = delegate (string[] saEvtMsg) { };

        public void Notify(WrpRequest oRq, WrpMsg oMsg, Object oContext)
        {
            try
            {
                int iRq = oRq.GetRpCount();
                CBEvent.Invoke(new string[] { "NLM_UNREG_OK", "OK" });
            }
            catch
            {
                //Intentionally ignored
            }
        }
    }
}

using System;

using OmneWrapDotNet;

namespace sellalin
{
    /// <summary>
    /// Register this as the callback when a request's reply is not needed.
    /// </summary>
    public class IgnoreResponseCB : IWrpRqCB
    {
        public void Notify(WrpRequest oRq, WrpMsg oMsg, Object oContext)
        {
            //Do nothing here to ignore the response
        }
    }
}

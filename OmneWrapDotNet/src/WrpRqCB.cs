using System;

using com.omnesys.omne.om;
using com.omnesys.omne.ose;
using com.omnesys.omne.divdns;
using com.omnesys.omne.@base;
using com.omnesys.omne.intf;

namespace OmneWrapDotNet
{
    /// <summary>
    /// Implements RqCb for Omne Streaming Engine.
    /// </summary>
    internal class WrpRqCB : RqCb
    {
        #region Declarations
        /// <summary>
        /// Id of the originating request.
        /// </summary>
        private string sRequestId;

        /// <summary>
        /// Name of the originating admin socket.
        /// </summary>
        private string sAdmSock;

        /// <summary>
        /// IWrpRqCB of the caller.
        /// </summary>
        private IWrpRqCB oWrpRqCB;

        /// <summary>
        /// Context that is set when the request is sent.
        /// </summary>
        private object oContext;
        #endregion

        #region Constructors
        /// <summary>
        /// Clears all references so a late notify cannot reach the caller; RemRqInfo calls it.
        /// </summary>
        internal void Close()
        {
            try {
                sRequestId = "";
                sAdmSock = "";
                oWrpRqCB = null;
                oContext = null;
            } catch { }
        }

        internal WrpRqCB(string sRequestId, string sAdmSock, IWrpRqCB oWrpRqCB, Object oContext)
        {
            this.sRequestId = sRequestId;
            this.sAdmSock = sAdmSock;
            this.oWrpRqCB = oWrpRqCB;
            this.oContext = oContext;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Handles the RqCb notify callback.
        /// </summary>
        /// <param name="oRq"></param>
        /// <param name="oNM"></param>
        /// <param name="oContext"></param>
        public void notify(OMRequest oRq, OMNM oNM, Object oContext)
        {
            // The reply is always passed as null; reply data travels in the request's replies.
            WrpRequest oWrpRq = null;
            WrpMsg oReply = null;

            if (oRq != null) {
                try {
                    oWrpRq = Wrapper.OMRequestToWrpRequest(oRq);
                } catch (Exception ex) { throw new Exception("[WrpRqCB.notify]: Could not create WrpRequest: " + ex.Message); }
            }
            if (oWrpRq != null) {
                try {
                    // The context passed in by the engine is forwarded, not the one stored at
                    // construction.
                    this.oWrpRqCB.Notify(oWrpRq, oReply, oContext);
                } catch { }
                // Cleanup runs whether or not the caller's handler threw, so each request is
                // notified once; a notify with a null request skips cleanup.
                Wrapper.GetEngine(this.sAdmSock).oEngine.removeRq(oRq);
                Wrapper.RemRqInfo(this.sAdmSock, sRequestId);
            }
        }
        #endregion
    }
} // end namespace

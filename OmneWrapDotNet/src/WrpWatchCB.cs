using com.omnesys.omne.om;
using com.omnesys.omne.ose;
using com.omnesys.omne.divdns;
using com.omnesys.omne.@base;
using com.omnesys.omne.intf;

namespace OmneWrapDotNet
{
    /// <summary>
    /// Implements WatchCb for Omne Streaming Engine.
    /// </summary>
    internal class WrpWatchCB : WatchCb
    {
        #region Declarations
        private string sSubscribeId;
        private string sDDAdmSock;
        internal IWrpWatchCB oWatchCB;
        #endregion

        #region Constructors
        /// <summary>
        /// sSubscribeId is stored but not read by notify.
        /// </summary>
        internal WrpWatchCB(string sSubscribeId, string sDDAdmSock, IWrpWatchCB oWatchCB)
        {
            this.sSubscribeId = sSubscribeId;
            this.sDDAdmSock = sDDAdmSock;
            this.oWatchCB = oWatchCB;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Notifies the caller's watch callback that a watch has been fired.
        /// </summary>
        /// <param name="oNM"></param>
        /// <param name="iType"></param>
        /// <param name="oWatch"></param>
        /// <param name="oContext"></param>
        public void notify(OMNM oNM, int iType, WatchInfo oWatch, object oContext)
        {
            // If conversion fails this is null and the handler still receives it.
            WrpMsg oMsg = Wrapper.OMNMToWrpMsg(oNM);
            try {
                // The admin socket name is passed so one handler can serve several engines;
                // handler exceptions are swallowed so they never reach the engine's thread.
                oWatchCB.Notify(oMsg, this.sDDAdmSock);
            } catch { }
        }
        #endregion
    }
} // end namespace

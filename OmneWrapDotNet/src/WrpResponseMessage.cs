/*
 * Lets a page write its reply. SendMsg converts a WrpMsg to an OMNM and appends the serialized
 * form to the engine's write message, which is held from construction.
 */
using System;

using com.omnesys.omne.om;
using com.omnesys.omne.ose;
using com.omnesys.omne.divdns;
using com.omnesys.omne.@base;
using com.omnesys.omne.intf;

namespace OmneWrapDotNet
{
    public class WrpResponseMessage
    {
        #region Declarations
        private OMMessage oWriteMsg;
        #endregion

        #region Constructors
        internal WrpResponseMessage(OMMessage oWriteMsg)
        {
            this.oWriteMsg = oWriteMsg;
        }
        #endregion

        #region Methods
        #endregion

        #region Public Methods
        /// <summary>
        /// Sends a message to application.
        /// </summary>
        /// <param name="oMsg"></param>
        public void SendMsg(WrpMsg oMsg)
        {
            try {
                OMNM oNM = Wrapper.WrpMsgToOMNM(oMsg);
                // If conversion fails, WrpMsgToOMNM returns null and OMwriteMsg then throws, so
                // the caller gets a wrapped exception.
                this.oWriteMsg.OMappendMsg(oNM.OMwriteMsg());
            } catch (Exception ex) { throw new Exception("[" + this.GetType().Name + ".AppendMsg]: " + ex.Message); }
        }
        #endregion
    }
} // end namespace

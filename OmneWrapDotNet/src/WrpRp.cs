using System.Collections.Generic;

using com.omnesys.omne.om;
using com.omnesys.omne.ose;
using com.omnesys.omne.divdns;
using com.omnesys.omne.@base;
using com.omnesys.omne.intf;

namespace OmneWrapDotNet
{
    /// <summary>
    /// Encapsulates the reply to a request.
    /// </summary>
    public class WrpRp
    {
        #region Declarations
        /// <summary>
        /// Holds the OMRp code message.
        /// Use GetRpCodeMsg to retrieve this value.
        /// </summary>
        internal WrpMsg oCodeMsg;

        /// <summary>
        /// Holds the optional OMRp messages.
        /// Use GetRpMsgs to retrieve this value.
        /// </summary>
        internal List<WrpMsg> oRpMsgs;
        #endregion

        #region Constructors
        /// <summary>
        /// Do not instantiate directly.
        /// </summary>
        internal WrpRp()
        {
            // The code message starts empty rather than null so callers can read it before any
            // reply is copied in.
            this.oCodeMsg = new WrpMsg();
            // Starts empty; GetRpMsgs never returns null for a freshly built reply.
            this.oRpMsgs = new List<WrpMsg>();
        }
        #endregion

        #region Methods
        #endregion

        #region Public methods
        /// <summary>
        /// Returns the code message.
        /// </summary>
        public WrpMsg GetRpCodeMsg()
        {
            // Returns the live instance, so changes made by the caller are seen by this reply.
            return this.oCodeMsg;
        }

        /// <summary>
        /// Returns the optional messages.
        /// </summary>
        public List<WrpMsg> GetRpMsgs()
        {
            // Returns the live list, not a copy.
            return this.oRpMsgs;
        }

        #endregion
    } // end WrpRp
} // end namespace

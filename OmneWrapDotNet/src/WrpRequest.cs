using System;

using com.omnesys.omne.om;
using com.omnesys.omne.ose;
using com.omnesys.omne.divdns;
using com.omnesys.omne.@base;
using com.omnesys.omne.intf;

namespace OmneWrapDotNet
{
    /// <summary>
    /// Encapsulates a request.
    /// Each request in Omne has a list of optional
    /// replys.
    /// </summary>
    public class WrpRequest
    {
        #region Declarations
        /// <summary>
        /// Holds the OMRequest message.
        /// </summary>
        internal WrpMsg oRqMsg;

        /// <summary>
        /// Holds the number of replies for this request.
        /// Use GetRpCount to retrieve this value.
        /// </summary>
        internal int iRpCount;

        /// <summary>
        /// Array of replies.
        /// Use GetRp(int) to retrieve a reply.
        /// </summary>
        internal WrpRp[] oaWrpRp;
        #endregion

        #region Constructors
        /// <summary>
        /// Field 0 of the request message always holds the request string.
        /// </summary>
        public WrpRequest(string sRequest)
        {
            this.oRqMsg = new WrpMsg();
            this.oRqMsg.MsgAddDataString(0, sRequest);
            this.iRpCount = 0;
            // One reply slot always exists, even before any reply arrives, so GetRp(0) never
            // returns null.
            this.oaWrpRp = new WrpRp[1];
            this.oaWrpRp[0] = new WrpRp();
        }
        #endregion

        #region Methods
        #endregion

        #region Public methods
        /// <summary>
        /// Returns the service/domain for this request.
        /// </summary>
        public string GetRequest()
        {
            if (this.oRqMsg == null) {
                return "";
            }
            // Guards the empty case so a request with no field 0 reads as the empty string.
            if (this.oRqMsg.MsgGetDataCount(0) <= 0) {
                return "";
            }
            return this.oRqMsg.MsgGetDataString(0, 0);
        }

        /// <summary>
        /// Returns the request message.
        /// </summary>
        public WrpMsg GetRqMsg()
        {
            return this.oRqMsg;
        }

        /// <summary>
        /// Returns the number of replies to this request.
        /// </summary>
        public int GetRpCount()
        {
            // Can exceed the number of reply objects: only the first reply is ever copied in.
            return this.iRpCount;
        }

        /// <summary>
        /// Returns reply at specified index.
        /// </summary>
        /// <param name="iIndex"></param>
        public WrpRp GetRp(int iIndex)
        {
            if (this.oaWrpRp == null) {
                return null;
            }
            // A negative index is not caught here and throws.
            if (iIndex >= this.oaWrpRp.Length) {
                return null;
            }
            return this.oaWrpRp[iIndex];
        }
        #endregion

    } // end WrpRequest
} // end namespace

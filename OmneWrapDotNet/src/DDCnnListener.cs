using System;

using com.omnesys.omne.om;
using com.omnesys.omne.ose;
using com.omnesys.omne.divdns;
using com.omnesys.omne.@base;
using com.omnesys.omne.intf;

namespace OmneWrapDotNet
{
    /// <summary>
    /// Implements OMConnectionListener for Omne Streaming Engine.
    /// </summary>
    internal class DDCnnListener : OMConnectionListener
    {
        #region Declarations
        /// <summary>
        /// Delegate for DD connection status changes.
        /// </summary>
        /// <param name="oWrpCnnState">Numeric state.</param>
        /// <param name="sWrpCnnState">Text state.</param>
        internal delegate void CnnStatusHandler(WrpCnnState oWrpCnnState, string sWrpCnnState);

        /// <summary>
        /// Event to raise on DD connection status changes.
        /// </summary>
        internal event CnnStatusHandler CnnStatusEvent
        {
            // Add and remove lock on this instance, so raising must copy the delegate first.
            add
            {
                lock (this)
                {
                    _cnnStatusEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _cnnStatusEvent -= value;
                }
            }
        }

        /// <summary>
        /// Defines a dummy method for the actual delegate to point to.
        /// </summary>
        CnnStatusHandler _cnnStatusEvent = new CnnStatusHandler(delegate
        {
            // do nothing...placeholder method
        });

        /// <summary>
        /// Raises a DD connection status event.
        /// </summary>
        /// <param name="oDDCnnState">Numeric state.</param>
        /// <param name="sDDCnnState">Text state.</param>
        void RaiseCnnStatusEvent(WrpCnnState oDDCnnState, string sDDCnnState)
        {
            try {
                // be careful when retrieving the event--we could be in
                // the middle of a thread-unsafe add or remove...
                CnnStatusHandler handler = _cnnStatusEvent;
                // Exceptions from subscribers are swallowed so they do not reach the engine's
                // callback thread.
                handler(oDDCnnState, sDDCnnState);
            } catch { }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Maps engine event types 2, 3 and 4 to OPENED, CLOSED and BROKEN; any other type reports
        /// NONE.
        /// </summary>
        public void statusChange(OMConnectionEvent oEvent)
        {
            try {
                WrpCnnState oWrpCnnState;
                string sWrpCnnState;
                switch (oEvent.getType()) {
                    case 2:
                        {
                            oWrpCnnState = WrpCnnState.OPENED;
                            sWrpCnnState = "OPENED";
                            break;
                        }
                    case 3:
                        {
                            oWrpCnnState = WrpCnnState.CLOSED;
                            sWrpCnnState = "CLOSED";
                            break;
                        }
                    case 4:
                        {
                            oWrpCnnState = WrpCnnState.BROKEN;
                            sWrpCnnState = "BROKEN";
                            break;
                        }
                    default:
                        {
                            oWrpCnnState = WrpCnnState.NONE;
                            sWrpCnnState = "NONE";
                            break;
                        }
                }
                // Raised for every event type, including the unmapped ones.
                RaiseCnnStatusEvent(oWrpCnnState, sWrpCnnState);
            } catch (Exception ex) { throw new Exception("[" + GetType().Name + ".statusChange]: " + ex.Message); }
        }
        #endregion
    }
} // end namespace

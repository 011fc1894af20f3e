/*
 * Wraps one OMNE stream engine bound to a single admin socket and device. The constructor only
 * stores settings, Initialize builds the verse, engine, channel, connection listener and encyc,
 * and Start runs the engine, so calls must come in that order. Services, watches, requests and
 * broadcasts pass through oEngine, and the service pages and request callbacks are also recorded
 * in static members of Wrapper, keyed by the admin socket. Close undoes this step by step, and
 * status text and connection state changes go out through StatusEvent and CnnStatusEvent.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using com.omnesys.omne.om;
using com.omnesys.omne.ose;
using com.omnesys.omne.omnechannel;

namespace OmneWrapDotNet
{
    public class WrpEngine
    {
        /// <summary>
        /// The admin socket name prefixes every status message, watch id and request id, and keys
        /// this engine's service and request records in Wrapper.
        /// </summary>
        private string sAdmSock;
        private string sDevice;
        /// <summary>
        /// The device settings are handed to the OmneStreamEngine constructor; sSSLCertName is
        /// applied only when bDeviceSecure is true.
        /// </summary>
        private int iDeviceEncoding;
        private bool bDeviceSecure;
        private string sSSLCertName;

        /// <summary>
        /// These are created in Initialize and released in Close; after Close, oEngine is null, so
        /// later calls that use it fail.
        /// </summary>
        private OMNEVerse oVerse;
        internal OmneStreamEngine oEngine;
        private OmneChannel oChannel;
        private OseEnc oEncyc;
        private DDCnnListener oCnnListener;

        //*********************************************************************
        //Event
        //*********************************************************************
        public delegate void StatusHandler(string sStatusType, string sStatusMsg);
        /// <summary>
        /// Starting with an empty delegate lets the event be invoked with no null check, even when
        /// nobody has subscribed.
        /// </summary>
        public event StatusHandler StatusEvent = delegate { };
        internal delegate void CnnStatusHandler(string sAdminSocket, WrpCnnState oWrpCnnState, string sWrpCnnState);
        internal event CnnStatusHandler CnnStatusEvent = delegate { };
        /// <summary>
        /// The admin socket is prepended to each message, so with sAdmSock "A1", "Started." is
        /// raised as "[Engine (A1)]: Started.". Handler exceptions are swallowed so a failing
        /// subscriber cannot abort the step that reported.
        /// </summary>
        private void RaiseStatusEvent(string sStatusType, string sStatusMsg)
        {
            try
            {
                StatusEvent(sStatusType, "[Engine (" + sAdmSock + ")]: " + sStatusMsg);
            }
            catch { }
        }
        private void RaiseCnnStatusEvent(string sAdminSocket, WrpCnnState oWrpCnnState, string sWrpCnnState)
        {
            try
            {
                CnnStatusEvent(sAdminSocket, oWrpCnnState, sWrpCnnState);
            }
            catch { }
        }
        /// <summary>
        /// The listener reports only the state, so the handler adds this engine's admin socket
        /// before passing it on.
        /// </summary>
        private void oCnnListener_CnnStatusEvent(WrpCnnState oWrpCnnState, string sWrpCnnState)
        {
            RaiseCnnStatusEvent(sAdmSock, oWrpCnnState, sWrpCnnState);
        }
        //*********************************************************************
        //Functions
        //*********************************************************************
        internal void Initialize()
        {
            try
            {
                RaiseStatusEvent("Info", "Initilaizing...");
                //Verse
                RaiseStatusEvent("Info", "Verse...");
                oVerse = new OMNEVerse(sAdmSock);
                //Engine
                RaiseStatusEvent("Info", "Engine...");
                oEngine = new OmneStreamEngine(oVerse, sAdmSock, bDeviceSecure, sDevice, iDeviceEncoding, true);
                //Channel
                RaiseStatusEvent("Info", "Channel...");
                oChannel = oEngine.getOmneChannel();
                // For a secure device, the device is taken off the channel while the certificate
                // name is set, then added back.
                if (bDeviceSecure)
                {
                    oChannel.removeDevice(sDevice);
                    oEngine.setCertName(sSSLCertName);
                    oChannel.addDevice(sDevice);
                }
                // The heartbeat is turned on here and turned off again in Close.
                oChannel.enableHeartbeat(4000);
                //CnnListener
                RaiseStatusEvent("Info", "CnnListener...");
                oCnnListener = new DDCnnListener();
                // The handler is attached before the listener is given to the engine, so no state
                // change is missed.
                oCnnListener.CnnStatusEvent += new DDCnnListener.CnnStatusHandler(oCnnListener_CnnStatusEvent);
                oEngine.setConnectionListener(oCnnListener);

                //Encyc
                RaiseStatusEvent("Info", "Encyc...");
                oEncyc = oEngine.getEnc();
                //Set the Wrapper Str Package
                RaiseStatusEvent("Info", "Setting package...");
                // The wrapper package is added to the encyc here and removed again in Close.
                oEncyc.OMaddPackage(Wrapper.sPackage);

                //Done
                RaiseStatusEvent("Output", "Initilaized.");
            }
            catch (Exception ex) { throw new Exception("[" + this.GetType().Name + ".Initialize]: " + ex.Message); }
        }
        /// <summary>
        /// Each teardown step has its own try/catch so one failure does not skip the rest, and the
        /// outer catch means Close never throws. Services are unregistered before the engine stops,
        /// and request callback records are dropped after the engine's requests are removed.
        /// </summary>
        internal void Close()
        {
            try
            {
                RaiseStatusEvent("Info", "Closing...");
                //Unregister services
                try
                {
                    RaiseStatusEvent("Info", "Unregistering services...");
                    // A null list means no services, and UnregisterSrvc also removes each page
                    // record from Wrapper.
                    string[] sSrvcArr = Wrapper.GetSrvcList(sAdmSock);
                    if (sSrvcArr != null)
                    {
                        foreach (string sSrvc in sSrvcArr) { UnregisterSrvc(sSrvc); }
                    }
                }
                catch { }
                //Remove watches
                try
                {
                    RaiseStatusEvent("Info", "Removing watches...");
                    oEngine.removeAllWatches();
                }
                catch { }
                //Remove requests
                try
                {
                    RaiseStatusEvent("Info", "Removing requests...");
                    oEngine.removeAllRqs();
                }
                catch { }
                //Release callbacks
                try
                {
                    RaiseStatusEvent("Info", "Releasing request callbacks...");
                    // Each id is removed in its own try, so one failure does not leave the
                    // remaining callback records in place.
                    string[] sRqIdArr = Wrapper.GetRqIdList(sAdmSock);
                    if (sRqIdArr != null)
                    {
                        foreach (string sRqId in sRqIdArr)
                        {
                            try { Wrapper.RemRqInfo(sAdmSock, sRqId); }
                            catch { }
                        }
                    }
                }
                catch { }
                //Heartbeat
                try
                {
                    oCnnListener = null;
                    RaiseStatusEvent("Info", "Disabling heartbeat...");
                    // This local hides the field and fetches the channel from the engine again.
                    OmneChannel oChannel = oEngine.getOmneChannel();
                    oChannel.disableHeartbeat();
                }
                catch { }
                //Remove the wrapper package on Encyc
                try
                {
                    RaiseStatusEvent("Info", "Removing package from Encyc...");
                    oEncyc.OMremovePackage(Wrapper.sPackage);
                    oEncyc = null;
                }
                catch { }
                //Stop the engine
                try
                {
                    RaiseStatusEvent("Info", "Stopping engine...");
                    oEngine.stop();
                }
                catch { }
                // oEngine is cleared even if stop failed. The verse shutdown is outside any inner
                // try, so if oVerse is null (Initialize never ran), the outer catch skips the
                // "Closed." status.
                oEngine = null;                
                oVerse.OMshutdown();
                oVerse = null;
                //Done
                RaiseStatusEvent("Output", "Closed.");
            }
            catch { }
        }
        //*********************************************************************
        internal WrpEngine(string sDDName, string sDDAdminSocket, int iDDEncoding, bool bDDSecure, string sSSLCertName)
        {
            try
            {
                sSSLCertName = (sSSLCertName == null ? "" : sSSLCertName.Trim());

                sAdmSock = sDDAdminSocket;
                sDevice = sDDName;
                iDeviceEncoding = iDDEncoding;
                bDeviceSecure = bDDSecure;
                this.sSSLCertName = sSSLCertName;
            }
            catch (Exception ex) { throw new Exception("[DDEngine]: " + ex.Message); }
        }
        //*********************************************************************
        //Functions
        //*********************************************************************
        public void Start()
        {
            try
            {
                RaiseStatusEvent("Info", "Starting...");
                oEngine.start();
                RaiseStatusEvent("Output", "Started.");
            }
            catch (Exception ex) { throw new Exception("[" + this.GetType().Name + ".Start]: " + ex.Message); }
        }
        //*********************************************************************
        public void RegisterSrvc(string sSrvc, string sPage, WrpRegRqRule oRegRule)
        {
            try
            {
                int iRegRule = (int)oRegRule;
                //Add service to Wrapper
                Wrapper.AddSrvcPage(sAdmSock, sSrvc, sPage);
                //Register service
                oEngine.registerSrvc(sSrvc, "WrpStdPage", iRegRule);
            }
            catch (Exception ex) { throw new Exception("[" + this.GetType().Name + ".RegisterSrvc]: " + ex.Message); }
        }
        /// <summary>
        /// All errors are swallowed, which lets Close call this for every recorded service without
        /// stopping.
        /// </summary>
        public void UnregisterSrvc(string sSrvc)
        {
            try
            {
                //Remove the service from the Wrapper
                Wrapper.RemSrvcPage(sAdmSock, sSrvc);
                //Unregister service
                oEngine.unregisterSrvc(sSrvc);
            }
            catch { }
        }
        //*********************************************************************
        public void Subscribe(List<int> iLKeys, List<string> sLVals, IWrpWatchCB oWatchCB)
        {
            try
            {
                int iKeys = iLKeys.Count;
                int iVals = sLVals.Count;

                if (iKeys != iVals) throw new Exception("Mismatch in number of keys-vals");

                string sWatchId = sAdmSock + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");

                int[] iKeyArr = new int[iKeys];
                string[] sValArr = new string[iVals];
                for (int i = 0; i < iKeys; i++)
                {
                    iKeyArr[i] = iLKeys[i];
                    sValArr[i] = sLVals[i];
                }                
                // The caller's callback is wrapped together with the watch id and admin socket
                // before it is handed to the engine.
                WrpWatchCB oWatchCB_W = new WrpWatchCB(sWatchId, sAdmSock, oWatchCB);
                oEngine.addWatch(iKeyArr, sValArr, oWatchCB_W, null, false, 0, true, false, true, false);                
            }
            catch (Exception ex) { throw new Exception("[" + this.GetType().Name + ".Subscribe]: " + ex.Message); }
        }
        /// <summary>
        /// The conversion, id creation, recording and send all run under the shared
        /// Wrapper.oLckCurrTicks lock. The one-millisecond sleep inside it spaces out successive
        /// calls so their tick counts differ. The id is the admin socket plus "_" plus the ticks
        /// since a fixed base date, for example "A1_1234".
        /// </summary>
        public void AddRq(WrpMsg oRqMsg, IWrpRqCB oRqCB, object oContext)
        {
            OMNM oOMNM = null;
            WrpRqCB oWrpRqCB = null;
            DateTime dtTim;
            Int64 iTick;
            string sRqId;
            try
            {
                lock (Wrapper.oLckCurrTicks)
                {
                    // The message is converted before any record is made, so a conversion failure
                    // leaves nothing to clean up.
                    oOMNM = Wrapper.WrpMsgToOMNM(oRqMsg);
                    //Create a unique RqId
                    dtTim = new DateTime(1900, 1, 1);
                    Thread.Sleep(1);
                    iTick = (DateTime.Now.Ticks - dtTim.Ticks);
                    sRqId = sAdmSock + "_" + iTick.ToString();
                    oWrpRqCB = new WrpRqCB(sRqId, sAdmSock, oRqCB, oContext);
                    // The callback is recorded before the request is sent, so a fast reply can
                    // already find its entry; a request that is not sent takes its entry back out.
                    Wrapper.AddRqInfo(sAdmSock, sRqId, oWrpRqCB);
                    try { oEngine.addRq(oOMNM, oWrpRqCB, oContext); }
                    catch { Wrapper.RemRqInfo(sAdmSock, sRqId); throw; }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("[" + this.GetType().Name + ".AddRq]: " + ex.Message);
            }
        }
        /// <summary>
        /// The message is sent with no callback and no Wrapper record, so nothing is tracked for a
        /// reply.
        /// </summary>
        public void SendBcast(WrpMsg oWrpMsg)
        {
            //The message fd and the msgtype are reset while sending
            try
            {                
                OMNM oOMNM = Wrapper.WrpMsgToOMNM(oWrpMsg);
                oEngine.sendMsg(oOMNM);
            }
            catch (Exception ex) { throw new Exception("[" + this.GetType().Name + ".SendBcast]: " + ex.Message); }
        }
        /// <summary>
        /// Removes every watch whose subscriptions match the pairs exactly and in order, not just
        /// the first match. Keys [1,2] with values ["x","y"] match fields (1,"x"),(2,"y") but not
        /// (2,"y"),(1,"x"). Empty lists remove nothing, because bMatch stays false when the inner
        /// loop never runs.
        /// </summary>
        public void Unsubscribe(List<int> iLKeys, List<string> sLVals)
        {
            try
            {
                int iKeys = iLKeys.Count;
                int iVals = sLVals.Count;

                if (iKeys != iVals) throw new Exception("Mismatch in number of keys-vals");
                IList oList = oEngine.getWatchList();
                if (oList != null)
                {
                    int iWatch = oList.Count;
                    WatchInfo oWatchInfo = null;

                    //Remove in reverse
                    for (int i = (iWatch - 1); i >= 0; i--)
                    {
                        // Walking from the end keeps the unvisited indexes valid if removeWatch
                        // shrinks this same list.
                        oWatchInfo = (WatchInfo)oList[i];
                        OMField[] iFields = oWatchInfo.getSubscriptions();
                        if (iFields != null)
                        {
                            // A watch with a different number of fields is skipped without
                            // comparing any of them.
                            if (iFields.Length == iKeys)
                            {
                                bool bMatch = false;
                                for (int j = 0; j < iKeys; j++)
                                {
                                    if (iFields[j].OMgetFieldId() == iLKeys[j] && iFields[j].OMgetDataString() == sLVals[j])
                                    {
                                        bMatch = true;
                                    }
                                    else
                                    {
                                        bMatch = false;
                                        break;
                                    }
                                }

                                if (bMatch)
                                {
                                    oEngine.removeWatch(oWatchInfo);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { throw new Exception("[" + this.GetType().Name + ".Unsubscribe]: " + ex.Message); }
        }
        /// <summary>
        /// Errors are swallowed, and no Wrapper records are touched.
        /// </summary>
        public void RemoveAllWatches()
        {
            try
            {
                oEngine.removeAllWatches();
            }
            catch { }
        }
    }
}

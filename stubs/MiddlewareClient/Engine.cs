// Stand-in for the middleware's client library (its engine side): written for this project from
// the calls OmneWrapDotNet makes, holding only those types and members. Not the maker's code.
// The engine links to the device stand-in (stubs/Device) over plain TCP on the address in the
// environment value MML_LOC_BROK_ADDR (host:port). Encoding, SSL and the certificate name are
// accepted and ignored: the link always stays plain.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

using com.omnesys.omne.om;
using com.omnesys.omne.@base;
using com.omnesys.omne.divdns;
using com.omnesys.omne.intf;
using com.omnesys.omne.omnechannel;
using com.omnesys.omne.omtp.data;

namespace com.omnesys.omne.intf
{
    public interface OMConnectionListener
    {
        void statusChange(OMConnectionEvent oEvent);
    }

    public interface RqCb
    {
        void notify(OMRequest oRq, OMNM oNM, object oContext);
    }

    public interface WatchCb
    {
        void notify(OMNM oNM, int iType, com.omnesys.omne.ose.WatchInfo oWatch, object oContext);
    }
}

namespace com.omnesys.omne.omnechannel
{
    public class OmneChannel
    {
        internal readonly List<string> lstDevices = new List<string>();
        internal int iHeartbeat;

        public void addDevice(string sDevice)
        {
            lstDevices.Add(sDevice);
        }

        public void removeDevice(string sDevice)
        {
            lstDevices.Remove(sDevice);
        }

        /// <summary>
        /// The interval, in milliseconds, at which a broken link is tried again.
        /// </summary>
        public void enableHeartbeat(int iInterval)
        {
            iHeartbeat = iInterval;
        }

        public void disableHeartbeat()
        {
            iHeartbeat = 0;
        }
    }
}

namespace com.omnesys.omne.ose
{
    /// <summary>
    /// The packages in which the engine looks up page classes.
    /// </summary>
    public class OseEnc
    {
        internal readonly List<string> lstPackages = new List<string>();

        public void OMaddPackage(string sPackage)
        {
            lock (lstPackages) {
                lstPackages.Add(sPackage);
            }
        }

        public void OMremovePackage(string sPackage)
        {
            lock (lstPackages) {
                lstPackages.Remove(sPackage);
            }
        }
    }

    /// <summary>
    /// A page answers the requests for a registered service.
    /// </summary>
    public abstract class OseStdPage
    {
        public abstract void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang);
    }

    public class WatchInfo
    {
        private readonly OMField[] oaFields;
        internal readonly WatchCb oCB;
        internal readonly object oContext;

        internal WatchInfo(OMField[] oaFields, WatchCb oCB, object oContext)
        {
            this.oaFields = oaFields;
            this.oCB = oCB;
            this.oContext = oContext;
        }

        public OMField[] getSubscriptions()
        {
            return oaFields;
        }

        /// <summary>
        /// True when the message holds every field/value pair of the watch.
        /// </summary>
        internal bool Matches(OMNM oNM)
        {
            foreach (OMField oField in oaFields) {
                bool bFound = false;
                for (int i = 0; i < oNM.OMgetFieldCount(oField.OMgetFieldId()); i++) {
                    bFound |= oNM.OMgetDataString(oField.OMgetFieldId(), i) == oField.OMgetDataString();
                }
                if (!bFound) {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// One engine: one link to the device, named by its admin socket. Callbacks run on the
    /// engine's reader thread, never under the engine's lock.
    /// </summary>
    public class OmneStreamEngine
    {
        private const int LINK_OPENED = 2, LINK_CLOSED = 3, LINK_BROKEN = 4;

        private readonly OMNEVerse oVerse;
        private readonly string sAdmSock;
        private readonly string sDevice;
        private readonly OmneChannel oChannel = new OmneChannel();
        private readonly OseEnc oEnc = new OseEnc();
        private OMConnectionListener oListener;

        private readonly object oLock = new object();
        private readonly Dictionary<string, string> dctSrvcPages = new Dictionary<string, string>();
        private readonly List<WatchInfo> lstWatches = new List<WatchInfo>();
        private readonly Dictionary<long, OMRequest> dctRqs = new Dictionary<long, OMRequest>();
        private long lLastRqId;
        private TcpClient oClient;
        private Stream oStream;
        private bool bStopped = true;

        public OmneStreamEngine(OMNEVerse oVerse, string sAdmSock, bool bSecure, string sDevice, int iEncoding, bool bFlag)
        {
            this.oVerse = oVerse;
            this.sAdmSock = sAdmSock;
            this.sDevice = sDevice;
            oChannel.addDevice(sDevice);
        }

        public OmneChannel getOmneChannel()
        {
            return oChannel;
        }

        public OseEnc getEnc()
        {
            return oEnc;
        }

        public void setCertName(string sCertName)
        {
        }

        public void setConnectionListener(OMConnectionListener oListener)
        {
            this.oListener = oListener;
        }

        #region Link
        /// <summary>
        /// Connects at once and reports OPENED or BROKEN; a reader thread then serves the link and
        /// opens it again every heartbeat interval after it breaks, until stop.
        /// </summary>
        public void start()
        {
            Stream oOpened;
            lock (oLock) {
                bStopped = false;
                oOpened = Open();
            }
            FireStatus(oOpened != null ? LINK_OPENED : LINK_BROKEN);
            Thread oReader = new Thread(() => Serve(oOpened));
            oReader.IsBackground = true;
            oReader.Name = sAdmSock;
            oReader.Start();
        }

        public void stop()
        {
            lock (oLock) {
                bStopped = true;
                CloseLink();
                Monitor.PulseAll(oLock);
            }
            FireStatus(LINK_CLOSED);
        }

        private void Serve(Stream oOpened)
        {
            while (true) {
                if (oOpened != null) {
                    ReadFrames(oOpened);
                    lock (oLock) {
                        if (bStopped) {
                            return;
                        }
                        if (oStream == oOpened) {
                            CloseLink();
                        }
                    }
                    FireStatus(LINK_BROKEN);
                }
                lock (oLock) {
                    if (!bStopped) {
                        Monitor.Wait(oLock, oChannel.iHeartbeat > 0 ? oChannel.iHeartbeat : 1000);
                    }
                    if (bStopped) {
                        return;
                    }
                    oOpened = Open();
                }
                if (oOpened != null) {
                    FireStatus(LINK_OPENED);
                }
            }
        }

        /// <summary>
        /// Called under the lock: connects, names the engine and registers its services.
        /// </summary>
        private Stream Open()
        {
            try {
                string sAddr = OMMisc.GetEnv("MML_LOC_BROK_ADDR");
                int iColon = sAddr.LastIndexOf(':');
                TcpClient oNewClient = new TcpClient();
                oNewClient.Connect(sAddr.Substring(0, iColon), int.Parse(sAddr.Substring(iColon + 1)));
                oNewClient.NoDelay = true;
                oClient = oNewClient;
                oStream = oNewClient.GetStream();
                new OmtpFrame("HELLO", 0, sAdmSock, sDevice).Write(oStream);
                foreach (string sSrvc in dctSrvcPages.Keys) {
                    new OmtpFrame("REG", 0, sSrvc, "").Write(oStream);
                }
                return oStream;
            } catch {
                CloseLink();
                return null;
            }
        }

        private void CloseLink()
        {
            try {
                if (oClient != null) {
                    oClient.Close();
                }
            } catch { }
            oClient = null;
            oStream = null;
        }

        private void FireStatus(int iType)
        {
            OMConnectionListener oCurrent = oListener;
            try {
                if (oCurrent != null) {
                    oCurrent.statusChange(new OMConnectionEvent(iType));
                }
            } catch { }
        }

        /// <summary>
        /// Called under the lock; throws while the link is down.
        /// </summary>
        private void Send(OmtpFrame oFrame)
        {
            if (oStream == null) {
                throw new Exception("Link to the device is down (" + sAdmSock + ").");
            }
            oFrame.Write(oStream);
        }

        private void ReadFrames(Stream oLink)
        {
            try {
                OmtpFrame oFrame;
                while ((oFrame = OmtpFrame.Read(oLink)) != null) {
                    try {
                        switch (oFrame.sKind) {
                            case "RP": OnReply(oFrame); break;
                            case "RQ": OnRequest(oFrame, oLink); break;
                            case "BCAST": OnBcast(OmtpFrame.Decode(oFrame.lstMsgs[0])); break;
                        }
                    } catch { }
                }
            } catch { }
        }
        #endregion

        #region Requests
        public void addRq(OMNM oMsg, RqCb oCB, object oContext)
        {
            OMRequest oRq = new OMRequest(oMsg.OMgetDataString(0, 0));
            oRq.oCB = oCB;
            oRq.oContext = oContext;
            lock (oLock) {
                oRq.lId = ++lLastRqId;
                OmtpFrame oFrame = new OmtpFrame("RQ", oRq.lId, oRq.OMgetRequest(), "");
                oFrame.lstMsgs.Add(oMsg.OMwriteMsg());
                Send(oFrame);
                dctRqs[oRq.lId] = oRq;
            }
        }

        public void removeRq(OMRequest oRq)
        {
            lock (oLock) {
                dctRqs.Remove(oRq.lId);
            }
        }

        public void removeAllRqs()
        {
            lock (oLock) {
                dctRqs.Clear();
            }
        }

        private void OnReply(OmtpFrame oFrame)
        {
            OMRequest oRq;
            lock (oLock) {
                if (!dctRqs.TryGetValue(oFrame.lId, out oRq)) {
                    return;
                }
            }
            ArrayList arrMsgs = new ArrayList();
            for (int i = 1; i < oFrame.lstMsgs.Count; i++) {
                arrMsgs.Add(OmtpFrame.Decode(oFrame.lstMsgs[i]));
            }
            oRq.AddRp(new OMRp(OmtpFrame.Decode(oFrame.lstMsgs[0]), arrMsgs));
            oRq.oCB.notify(oRq, null, oRq.oContext);
        }
        #endregion

        #region Services
        public void registerSrvc(string sSrvc, string sPage, int iRule)
        {
            lock (oLock) {
                dctSrvcPages[sSrvc] = sPage;
                if (oStream != null) {
                    Send(new OmtpFrame("REG", 0, sSrvc, ""));
                }
            }
        }

        public void unregisterSrvc(string sSrvc)
        {
            lock (oLock) {
                dctSrvcPages.Remove(sSrvc);
                if (oStream != null) {
                    Send(new OmtpFrame("UNREG", 0, sSrvc, ""));
                }
            }
        }

        /// <summary>
        /// Runs the service's page, found as package.page among the encyclopedia's packages, and
        /// sends what it appended as the reply; a failure is answered in field 32766.
        /// </summary>
        private void OnRequest(OmtpFrame oFrame, Stream oLink)
        {
            OMNM oCodeMsg = new OMNM();
            OMMessage oWriteMsg = new OMMessage();
            try {
                string sPage;
                lock (oLock) {
                    dctSrvcPages.TryGetValue(oFrame.sName, out sPage);
                }
                Type oPageType = FindPageType(sPage);
                if (oPageType == null) {
                    throw new Exception("No page for service " + oFrame.sName);
                }
                OseStdPage oPage = (OseStdPage)Activator.CreateInstance(oPageType);
                oPage.OMrunPage(oVerse, sAdmSock + ":" + sDevice, OmtpFrame.Decode(oFrame.lstMsgs[0]), oWriteMsg, "");
            } catch (Exception ex) {
                oCodeMsg.OMaddData(32766, System.Text.Encoding.UTF8.GetBytes(ex.Message));
            }
            OmtpFrame oReply = new OmtpFrame("RP", oFrame.lId, oFrame.sName, "");
            oReply.lstMsgs.Add(oCodeMsg.OMwriteMsg());
            oReply.lstMsgs.AddRange(oWriteMsg.lstMsgs);
            lock (oLock) {
                if (oStream == oLink) {
                    Send(oReply);
                }
            }
        }

        private Type FindPageType(string sPage)
        {
            if (sPage == null) {
                return null;
            }
            lock (oEnc.lstPackages) {
                foreach (string sPackage in oEnc.lstPackages) {
                    foreach (Assembly oAsm in AppDomain.CurrentDomain.GetAssemblies()) {
                        Type oType = oAsm.GetType(sPackage + "." + sPage);
                        if (oType != null) {
                            return oType;
                        }
                    }
                }
            }
            return null;
        }
        #endregion

        #region Watches and broadcasts
        public void addWatch(int[] iaKeys, string[] saVals, WatchCb oCB, object oContext, bool b1, int i1, bool b2, bool b3, bool b4, bool b5)
        {
            OMField[] oaFields = new OMField[iaKeys.Length];
            for (int i = 0; i < iaKeys.Length; i++) {
                oaFields[i] = new OMField(iaKeys[i], saVals[i]);
            }
            lock (oLock) {
                lstWatches.Add(new WatchInfo(oaFields, oCB, oContext));
            }
        }

        public IList getWatchList()
        {
            lock (oLock) {
                return new ArrayList(lstWatches);
            }
        }

        public void removeWatch(WatchInfo oWatch)
        {
            lock (oLock) {
                lstWatches.Remove(oWatch);
            }
        }

        public void removeAllWatches()
        {
            lock (oLock) {
                lstWatches.Clear();
            }
        }

        /// <summary>
        /// Broadcasts the message through the device to every engine linked to it.
        /// </summary>
        public void sendMsg(OMNM oMsg)
        {
            OmtpFrame oFrame = new OmtpFrame("BCAST", 0, "", "");
            oFrame.lstMsgs.Add(oMsg.OMwriteMsg());
            lock (oLock) {
                Send(oFrame);
            }
        }

        private void OnBcast(OMNM oNM)
        {
            List<WatchInfo> lstMatched;
            lock (oLock) {
                lstMatched = lstWatches.FindAll(w => w.Matches(oNM));
            }
            foreach (WatchInfo oWatch in lstMatched) {
                try {
                    oWatch.oCB.notify(oNM, 0, oWatch, oWatch.oContext);
                } catch { }
            }
        }
        #endregion
    }
}

// Stand-in for the middleware's device, written for this project: a loopback server that the
// engines of the client stand-in (stubs/MiddlewareClient) link to. It routes requests to the
// engine that registered the service, else to the back-end stand-in, and sends every broadcast to
// every linked engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using com.omnesys.omne.om;
using com.omnesys.omne.omtp.data;

namespace Device
{
    internal class Server
    {
        private class Link
        {
            internal TcpClient oClient;
            internal string sName = "?";

            internal void Send(OmtpFrame oFrame)
            {
                lock (this) {
                    oFrame.Write(oClient.GetStream());
                }
            }
        }

        private readonly TcpListener oListener;
        private readonly BackEnd oBackEnd;
        private readonly object oLock = new object();
        private readonly List<Link> lstLinks = new List<Link>();
        private readonly Dictionary<string, Link> dctSrvcs = new Dictionary<string, Link>();
        private readonly Dictionary<long, KeyValuePair<Link, long>> dctForwarded = new Dictionary<long, KeyValuePair<Link, long>>();
        private long lLastId;

        /// <summary>
        /// sAddr is host:port on this machine; port 0 takes any free port.
        /// </summary>
        internal Server(string sAddr, BackEnd oBackEnd)
        {
            int iColon = sAddr.LastIndexOf(':');
            oListener = new TcpListener(IPAddress.Parse(sAddr.Substring(0, iColon)), int.Parse(sAddr.Substring(iColon + 1)));
            oListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            this.oBackEnd = oBackEnd;
        }

        internal int Port
        {
            get { return ((IPEndPoint)oListener.LocalEndpoint).Port; }
        }

        internal void Start()
        {
            oListener.Start();
            Thread oAccept = new Thread(Accept);
            oAccept.IsBackground = true;
            oAccept.Start();
        }

        /// <summary>
        /// Stops listening and drops every link.
        /// </summary>
        internal void Stop()
        {
            oListener.Stop();
            lock (oLock) {
                foreach (Link oLink in lstLinks) {
                    oLink.oClient.Close();
                }
            }
        }

        private static void Log(string sMsg)
        {
            Console.WriteLine("[" + DateTime.Now.ToString("HH:mm:ss.fff") + "] " + sMsg);
        }

        private void Accept()
        {
            try {
                while (true) {
                    Link oLink = new Link();
                    oLink.oClient = oListener.AcceptTcpClient();
                    oLink.oClient.NoDelay = true;
                    lock (oLock) {
                        lstLinks.Add(oLink);
                    }
                    Thread oReader = new Thread(() => Serve(oLink));
                    oReader.IsBackground = true;
                    oReader.Start();
                }
            } catch { }
        }

        private void Serve(Link oLink)
        {
            try {
                OmtpFrame oFrame;
                while ((oFrame = OmtpFrame.Read(oLink.oClient.GetStream())) != null) {
                    Handle(oLink, oFrame);
                }
            } catch { }
            oLink.oClient.Close();
            lock (oLock) {
                lstLinks.Remove(oLink);
                foreach (string sSrvc in new List<string>(dctSrvcs.Keys)) {
                    if (dctSrvcs[sSrvc] == oLink) {
                        dctSrvcs.Remove(sSrvc);
                    }
                }
            }
            Log(oLink.sName + " left.");
        }

        private void Handle(Link oLink, OmtpFrame oFrame)
        {
            switch (oFrame.sKind) {
                case "HELLO":
                    oLink.sName = oFrame.sName + " (" + oFrame.sText + ")";
                    Log(oLink.sName + " linked.");
                    break;
                case "REG":
                    lock (oLock) {
                        dctSrvcs[oFrame.sName] = oLink;
                    }
                    Log(oLink.sName + " serves " + oFrame.sName + ".");
                    break;
                case "UNREG":
                    lock (oLock) {
                        if (dctSrvcs.ContainsKey(oFrame.sName) && dctSrvcs[oFrame.sName] == oLink) {
                            dctSrvcs.Remove(oFrame.sName);
                        }
                    }
                    break;
                case "RQ":
                    Route(oLink, oFrame);
                    break;
                case "RP":
                    KeyValuePair<Link, long> oOrigin;
                    lock (oLock) {
                        if (!dctForwarded.TryGetValue(oFrame.lId, out oOrigin)) {
                            return;
                        }
                        dctForwarded.Remove(oFrame.lId);
                    }
                    OmtpFrame oReply = new OmtpFrame("RP", oOrigin.Value, oFrame.sName, "");
                    oReply.lstMsgs = oFrame.lstMsgs;
                    TrySend(oOrigin.Key, oReply);
                    break;
                case "BCAST":
                    Broadcast(OmtpFrame.Decode(oFrame.lstMsgs[0]));
                    break;
            }
        }

        private void Route(Link oLink, OmtpFrame oFrame)
        {
            Log(oLink.sName + " asks " + oFrame.sName + ".");
            Link oServer;
            long lId = 0;
            lock (oLock) {
                if (dctSrvcs.TryGetValue(oFrame.sName, out oServer)) {
                    lId = ++lLastId;
                    dctForwarded[lId] = new KeyValuePair<Link, long>(oLink, oFrame.lId);
                }
            }
            if (oServer != null) {
                OmtpFrame oForward = new OmtpFrame("RQ", lId, oFrame.sName, "");
                oForward.lstMsgs = oFrame.lstMsgs;
                TrySend(oServer, oForward);
                return;
            }
            OMNM oCodeMsg = new OMNM();
            List<OMNM> lstRpMsgs = new List<OMNM>();
            List<OMNM> lstBcasts = new List<OMNM>();
            if (!oBackEnd.Answer(oFrame.sName, OmtpFrame.Decode(oFrame.lstMsgs[0]), oCodeMsg, lstRpMsgs, lstBcasts)) {
                BackEnd.Add(oCodeMsg, 32766, "No service " + oFrame.sName + ".");
            }
            OmtpFrame oReply = new OmtpFrame("RP", oFrame.lId, oFrame.sName, "");
            oReply.lstMsgs.Add(oCodeMsg.OMwriteMsg());
            foreach (OMNM oRpMsg in lstRpMsgs) {
                oReply.lstMsgs.Add(oRpMsg.OMwriteMsg());
            }
            TrySend(oLink, oReply);
            foreach (OMNM oBcast in lstBcasts) {
                Broadcast(oBcast);
            }
        }

        /// <summary>
        /// Sends the message to every linked engine; each engine keeps what its watches match.
        /// </summary>
        internal void Broadcast(OMNM oMsg)
        {
            OmtpFrame oFrame = new OmtpFrame("BCAST", 0, "", "");
            oFrame.lstMsgs.Add(oMsg.OMwriteMsg());
            List<Link> lstTo;
            lock (oLock) {
                lstTo = new List<Link>(lstLinks);
            }
            foreach (Link oLink in lstTo) {
                TrySend(oLink, oFrame);
            }
        }

        private static void TrySend(Link oLink, OmtpFrame oFrame)
        {
            try {
                oLink.Send(oFrame);
            } catch (IOException) {
                oLink.oClient.Close();
            } catch (ObjectDisposedException) { }
        }
    }
}

/*
 * Starts a local device server on a free loopback port, initialises the Wrapper against it and
 * checks engines, service requests, broadcast watches and reconnection through it. DeviceRun owns
 * the server and the Wrapper's process-wide state. Its Engine method initialises the Wrapper on
 * first use, feeds connection reports into qLinkStates and waits for each engine's OPENED report.
 * Dispose closes the Wrapper and stops the server. Callbacks turns reply and broadcast
 * notifications into blocking queues that Next reads with a timeout, so tests wait on events
 * instead of sleeping.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using OmneWrapDotNet;
using Xunit;

namespace sellalin.Tests
{
    /// <summary>
    /// A page of the test, found by Wrapper as "sellalin.Tests.EchoPage".
    /// </summary>
    public class EchoPage
    {
        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            // Field 1 of the reply joins socket, service and the request's field 2 with slashes.
            // An echo served on T__SRV and asked with "hello" gives "T__SRV/echo/hello", and one
            // with no field 2 gives "T__SRV/echo/".
            oResponseMessage.SendMsg(GeneralTests.Msg(1, sAdminSocket + "/" + sSrvc + "/" + oReadMsg.MsgGetDataString(2, 0)));
        }
    }

    /// <summary>
    /// Every notification only enqueues, so the test thread reads results through Next.
    /// </summary>
    public class Callbacks : IWrpRqCB, IWrpWatchCB
    {
        public readonly BlockingCollection<WrpRequest> qReplies = new BlockingCollection<WrpRequest>();
        public readonly BlockingCollection<WrpMsg> qBcasts = new BlockingCollection<WrpMsg>();

        public void Notify(WrpRequest oRq, WrpMsg oMsg, object oContext)
        {
            // The message and context are dropped; tests read responses from the request through
            // GetRp.
            qReplies.Add(oRq);
        }

        public void Notify(WrpMsg oReadMsg, string sAdminSocket)
        {
            qBcasts.Add(oReadMsg);
        }

        public static T Next<T>(BlockingCollection<T> q)
        {
            T o;
            // TryTake waits up to 10000 ms, and on timeout the assertion fails the test instead of
            // returning a default value.
            Assert.True(q.TryTake(out o, 10000), "nothing arrived");
            return o;
        }
    }

    /// <summary>
    /// The device stand-in on a free loopback port, with the wrapper initialised on it.
    /// </summary>
    public sealed class DeviceRun : IDisposable
    {
        internal Device.Server oServer;
        public readonly string sAddr;
        public readonly BlockingCollection<string> qLinkStates = new BlockingCollection<string>();

        public DeviceRun()
        {
            // Port 0 lets the OS pick a port, and the bound port is read back so Restart and
            // Initialize can reuse the same address.
            oServer = NewServer("127.0.0.1:0");
            sAddr = "127.0.0.1:" + oServer.Port;
        }

        internal static Device.Server NewServer(string sAddr)
        {
            // users.txt and trades.txt are expected next to the test binaries.
            string sBin = AppDomain.CurrentDomain.BaseDirectory;
            Device.Server oServer = new Device.Server(sAddr, new Device.BackEnd(Path.Combine(sBin, "users.txt"), Path.Combine(sBin, "trades.txt")));
            oServer.Start();
            return oServer;
        }

        public void Restart()
        {
            oServer.Stop();
            // The new server rebinds the same address, so engines see a dropped link and reconnect
            // to the same port.
            oServer = NewServer(sAddr);
        }

        public WrpEngine Engine(string sAdminSocket)
        {
            // A null socket-name list is taken as "not initialised", so only the first Engine call
            // of a run initialises the Wrapper and installs the status callback.
            if (Wrapper.GetEngineSockNames() == null) {
                Wrapper.Initialize("sellalin.Tests", sAddr, "", "", "", "", "", "", "tester", "", "", "", "", "");
                // Each report is queued as socket name then state, for example "T__A OPENED". The
                // third argument is ignored.
                Wrapper.CnnStatusCB = (s, o, t) => qLinkStates.Add(s + " " + o);
            }
            WrpEngine oEngine = Wrapper.CreateEngine("DD_TEST", sAdminSocket, WrpCnnType.NORMAL);
            oEngine.Start();
            // Waiting here keeps tests from sending before the link is up. Any other first report
            // fails the test.
            Assert.Equal(sAdminSocket + " OPENED", Callbacks.Next(qLinkStates));
            return oEngine;
        }

        public static WrpRequest Ask(WrpEngine oEngine, string sSrvc, params object[] oaPairs)
        {
            Callbacks oCB = new Callbacks();
            WrpMsg oMsg = new WrpRequest(sSrvc).GetRqMsg();
            // oaPairs alternates field number and value, so Ask(e, "echo", 2, "hello") adds field
            // 2 = "hello".
            for (int i = 0; i < oaPairs.Length; i += 2) {
                oMsg.MsgAddDataString((int)oaPairs[i], (string)oaPairs[i + 1]);
            }
            // A fresh Callbacks per call means the reply taken is this request's own.
            oEngine.AddRq(oMsg, oCB, null);
            return Callbacks.Next(oCB.qReplies);
        }

        public void Dispose()
        {
            Wrapper.Close();
            Wrapper.CnnStatusCB = null;
            oServer.Stop();
        }
    }

    public class WrapperTests
    {
        [Fact]
        public void InitializeAndEnginesReachTheDevice()
        {
            using (DeviceRun oRun = new DeviceRun()) {
                WrpEngine oEngine = oRun.Engine("T__A");
                Assert.Same(oEngine, Wrapper.GetEngine("T__A"));
                Assert.Equal(new[] { "T__A" }, Wrapper.GetEngineSockNames());
                Wrapper.CloseEngine("T__A");
                Assert.Equal("T__A CLOSED", Callbacks.Next(oRun.qLinkStates));
            }
        }

        [Fact]
        public void RequestIsAnsweredByTheRegisteredPage()
        {
            using (DeviceRun oRun = new DeviceRun()) {
                WrpEngine oServing = oRun.Engine("T__SRV");
                WrpEngine oAsking = oRun.Engine("T__ASK");
                oServing.RegisterSrvc("echo", "EchoPage", WrpRegRqRule.FORWARD_ALL);
                // The "sync" round trip on the serving engine lets the registration settle before
                // the other engine asks.
                DeviceRun.Ask(oServing, "sync");
                WrpRequest oRq = DeviceRun.Ask(oAsking, "echo", 2, "hello");
                Assert.Equal("echo", oRq.GetRequest());
                // An empty code-message text is what a successful reply carries here.
                Assert.Equal("", CGeneral.GetCodeMsgString(oRq.GetRp(0).GetRpCodeMsg()));
                Assert.Equal("T__SRV/echo/hello", oRq.GetRp(0).GetRpMsgs()[0].MsgGetDataString(1, 0));

                oServing.UnregisterSrvc("echo");
                DeviceRun.Ask(oServing, "sync");
                Assert.Equal("No service echo.", DeviceRun.Ask(oAsking, "echo").GetRp(0).GetRpCodeMsg().MsgGetDataString(32766, 0));
            }
        }

        [Fact]
        public void BroadcastsReachTheMatchingWatchesOnly()
        {
            using (DeviceRun oRun = new DeviceRun()) {
                WrpEngine oWatching = oRun.Engine("T__W");
                WrpEngine oSending = oRun.Engine("T__S");
                Callbacks oCB = new Callbacks();
                oWatching.Subscribe(new List<int> { 12003, 64056 }, new List<string> { "B", "BRK9" }, oCB);
                oWatching.Subscribe(new List<int> { 20008 }, new List<string> { "mark" }, oCB);
                // Watches match only when every pair matches. Here 12003 is "S", not "B", so
                // nothing arrives. The next send has the same pairs in swapped order and does
                // match.
                oSending.SendBcast(GeneralTests.Msg(12003, "S", 64056, "BRK9", 1, "other side"));
                oSending.SendBcast(GeneralTests.Msg(64056, "BRK9", 12003, "B", 1, "match"));
                Assert.Equal("match", Callbacks.Next(oCB.qBcasts).MsgGetDataString(1, 0));

                oWatching.Unsubscribe(new List<int> { 12003, 64056 }, new List<string> { "B", "BRK9" });
                oSending.SendBcast(GeneralTests.Msg(64056, "BRK9", 12003, "B", 1, "match"));
                oSending.SendBcast(GeneralTests.Msg(20008, "mark"));
                // The re-sent match is no longer delivered, so "mark" is the next item. This shows
                // that only the first watch was removed.
                Assert.Equal("mark", Callbacks.Next(oCB.qBcasts).MsgGetDataString(20008, 0));

                oWatching.RemoveAllWatches();
                oSending.SendBcast(GeneralTests.Msg(20008, "mark"));
                // The round trip gives a late broadcast time to arrive before the empty count is
                // checked.
                DeviceRun.Ask(oWatching, "sync");
                Assert.Equal(0, oCB.qBcasts.Count);
            }
        }

        [Fact]
        public void DroppedLinkReportsBrokenThenOpensAndRegistersAgain()
        {
            using (DeviceRun oRun = new DeviceRun()) {
                WrpEngine oServing = oRun.Engine("T__SRV");
                oServing.RegisterSrvc("echo", "EchoPage", WrpRegRqRule.FORWARD_ALL);
                oRun.Restart();
                Assert.Equal("T__SRV BROKEN", Callbacks.Next(oRun.qLinkStates));
                // Assert.Throws requires exactly Exception, not a subclass, while the link is
                // down.
                Assert.Throws<Exception>(() => DeviceRun.Ask(oServing, "echo"));
                Assert.Equal("T__SRV OPENED", Callbacks.Next(oRun.qLinkStates));
                // The service answers again without a new RegisterSrvc call. The missing field 2
                // leaves the trailing slash.
                Assert.Equal("T__SRV/echo/", DeviceRun.Ask(oServing, "echo").GetRp(0).GetRpMsgs()[0].MsgGetDataString(1, 0));
            }
        }
    }
}

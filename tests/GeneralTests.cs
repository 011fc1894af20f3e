/*
 * Unit tests that call the wrapper's message types, CGeneral's helpers and the callback classes
 * directly in the test's own domain, building messages and requests by hand. Msg turns key/value
 * pairs into a WrpMsg, Replied wraps a code message and reply messages as one reply, and Fill
 * builds a complete fill. The callback tests subscribe to CBEvent and assert on the strings
 * raised. CGeneral's fields are static and shared across tests, so tests that depend on them set
 * them first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.omnesys.omne.om;
using OmneWrapDotNet;
using Xunit;

namespace sellalin.Tests
{
    public class GeneralTests
    {
        /// <summary>
        /// Arguments alternate int key then string value. Msg(5, "ab", 5, "cd") adds two values
        /// under key 5. An odd count fails on the missing last value.
        /// </summary>
        internal static WrpMsg Msg(params object[] oaPairs)
        {
            WrpMsg oMsg = new WrpMsg();
            for (int i = 0; i < oaPairs.Length; i += 2) {
                oMsg.MsgAddDataString((int)oaPairs[i], (string)oaPairs[i + 1]);
            }
            return oMsg;
        }

        /// <summary>
        /// A request as Wrapper hands it to the callbacks: one reply with a code message and
        /// reply messages.
        /// </summary>
        internal static WrpRequest Replied(WrpMsg oCodeMsg, params WrpMsg[] oaRpMsgs)
        {
            WrpRequest oRq = new WrpRequest("svc");
            // Makes slot 0 hold the one reply; the code message and the reply messages below go
            // into that slot.
            oRq.iRpCount = 1;
            oRq.oaWrpRp[0].oCodeMsg = oCodeMsg;
            oRq.oaWrpRp[0].oRpMsgs.AddRange(oaRpMsgs);
            return oRq;
        }

        [Fact]
        public void WrpMsgAddsReadsDeletesAndDumps()
        {
            // Key 5 ends up with two values and key 7 with one empty value.
            WrpMsg oMsg = Msg(5, "ab", 5, "cd", 7, "");
            Assert.Equal(2, oMsg.MsgGetDataCount(5));
            Assert.Equal("cd", oMsg.MsgGetDataString(5, 1));
            // An index past the last value, here 2 under key 5, reads as an empty string rather
            // than throwing.
            Assert.Equal("", oMsg.MsgGetDataString(5, 2));
            StringBuilder sb = new StringBuilder();
            oMsg.MsgDump(sb);
            // The expected text pins the dump's format, including the empty value of key 7, which
            // ends the dump as "7 0 ".
            Assert.Equal("5 1 ab 5 1 cd 7 0 ", sb.ToString());
            oMsg.MsgDeleteField(5);
            // Deleting a key removes all of its values. A message with no fields returns null, not
            // an empty list.
            Assert.Equal(new List<int> { 7 }, oMsg.MsgGetFields());
            Assert.Null(new WrpMsg().MsgGetFields());
        }

        [Fact]
        public void WrpMsgRoundTripsThroughOMNMAndOMRequest()
        {
            // A round trip through OMNM keeps the keys in first-added order and keeps the empty
            // second value of key 9 as "".
            WrpMsg oBack = Wrapper.OMNMToWrpMsg(Wrapper.WrpMsgToOMNM(Msg(0, "svc", 9, "x", 9, "", 3, "y")));
            Assert.Equal(new List<int> { 0, 9, 3 }, oBack.MsgGetFields());
            Assert.Equal(new[] { "x", "" }, new[] { oBack.MsgGetDataString(9, 0), oBack.MsgGetDataString(9, 1) });
            // The two directions treat empty input differently: an empty WrpMsg gives a null OMNM,
            // while an empty OMNM still gives a message.
            Assert.Null(Wrapper.WrpMsgToOMNM(new WrpMsg()));
            Assert.NotNull(Wrapper.OMNMToWrpMsg(new OMNM()));

            OMRequest oRq = new OMRequest("svc");
            // One reply, made of a code message and two reply messages, must come across into the
            // WrpRequest with its order kept.
            oRq.AddRp(new OMRp(Wrapper.WrpMsgToOMNM(Msg(32766, "E1")), new ArrayList { Wrapper.WrpMsgToOMNM(Msg(1, "r1")), Wrapper.WrpMsgToOMNM(Msg(1, "r2")) }));
            WrpRequest oWrpRq = Wrapper.OMRequestToWrpRequest(oRq);
            Assert.Equal("svc", oWrpRq.GetRequest());
            Assert.Equal(1, oWrpRq.GetRpCount());
            Assert.Equal("E1", oWrpRq.GetRp(0).GetRpCodeMsg().MsgGetDataString(32766, 0));
            Assert.Equal("r2", oWrpRq.GetRp(0).GetRpMsgs()[1].MsgGetDataString(1, 0));
        }

        [Fact]
        public void CGeneralRules()
        {
            // Encryption must change the text and decrypt back to it, and an empty string stays
            // empty.
            string sEnc = CGeneral.EncryptStr("s3cret");
            Assert.NotEqual("s3cret", sEnc);
            Assert.Equal("s3cret", CGeneral.DecryptStr(sEnc));
            Assert.Equal("", CGeneral.EncryptStr(""));

            // Columns are counted from 1 and any listed character splits them. In "a|b,c", column
            // 2 is "b" and column 3 is "c"; a column past the end gives "".
            Assert.Equal("b", CGeneral.GetCol("a|b,c", "|,", 2));
            Assert.Equal("c", CGeneral.GetCol("a|b,c", "|,", 3));
            Assert.Equal("", CGeneral.GetCol("a|b", "|", 4));

            // Input that does not parse gives 05:30 on 1 Jan 1970, and "3600" gives one hour more,
            // 06:30.
            Assert.Equal(new DateTime(1970, 1, 1, 6, 30, 0), CGeneral.GetBOEDate("3600"));
            Assert.Equal(new DateTime(1970, 1, 1, 5, 30, 0), CGeneral.GetBOEDate("x"));

            // Values of field 32766 are joined with " ~ ", but an empty first value makes the
            // whole result "".
            Assert.Equal("E1 ~ E2", CGeneral.GetCodeMsgString(Msg(32766, "E1", 32766, "E2")));
            Assert.Equal("", CGeneral.GetCodeMsgString(Msg(32766, "", 32766, "E2")));

            DateTime dt;
            Assert.True(CGeneral.TryParseDateBrit("31/12/2024", out dt));
            Assert.Equal(new DateTime(2024, 12, 31), dt);
            Assert.True(CGeneral.TryParseDateAmer("12/31/2024", out dt));
            Assert.Equal(new DateTime(2024, 12, 31), dt);
            // A British parse fails on month 31 and resets the out value to DateTime.MinValue.
            Assert.False(CGeneral.TryParseDateBrit("12/31/2024", out dt));
            Assert.Equal(DateTime.MinValue, dt);
            Assert.False(CGeneral.TryParseDateAmer("12/x", out dt));
        }

        /// <summary>
        /// Returns null when Notify raises no event; otherwise it returns the array from the last
        /// event raised.
        /// </summary>
        private static string[] Login(WrpRequest oRq)
        {
            string[] saEvt = null;
            LoginCB oCB = new LoginCB();
            oCB.CBEvent += s => saEvt = s;
            oCB.Notify(oRq, null, null);
            return saEvt;
        }

        [Fact]
        public void LoginCBReadsTheReturnCode()
        {
            // An empty code message means success, with the other four slots empty.
            Assert.Equal(new[] { "OK", "OK", "", "", "" }, Login(Replied(new WrpMsg())));
            // Code 1753 asks for 2FA. The two 48104 values fill slots 1 and 2 and the two 53005
            // values fill slots 3 and 4.
            Assert.Equal(new[] { "Ans2FA", "Q1", "Q2", "3", "7" },
                Login(Replied(Msg(32766, "1753", 48104, "Q1", 48104, "Q2", 53005, "3", 53005, "7"))));
            Assert.Equal(new[] { "Exception", "User enabled for 2FA, but questions not registered.", "", "", "" }, Login(Replied(Msg(32766, "1755"))));
            // Any other code is reported as the code and its text joined by " ~ ".
            Assert.Equal(new[] { "Exception", "1001 ~ Bad password", "", "", "" }, Login(Replied(Msg(32766, "1001", 32766, "Bad password"))));
            // A request that was never given a reply raises no event.
            Assert.Null(Login(new WrpRequest("om_login")));
        }

        [Fact]
        public void GetUserInfoCBSetsTypeBrokerAndLocation()
        {
            List<string> lstEvts = new List<string>();
            GetUserInfoCB oCB = new GetUserInfoCB();
            oCB.sCalledFrom = "frmLogin";
            oCB.CBEvent += (t, m) => lstEvts.Add(t + ":" + m);
            // Type and broker are taken from the first reply message and the location from the
            // ncx_fo message. One OK event is raised and the static fields are set.
            oCB.Notify(Replied(new WrpMsg(), Msg(54036, "ADMIN", 64056, "BRK7"), Msg(63001, "ncx_fo", 64027, "LOC7")), null, null);
            Assert.Equal(new[] { "OK:OK" }, lstEvts);
            Assert.Equal(new[] { "ADMIN", "BRK7", "LOC7" }, new[] { CGeneral.sUserType, CGeneral.sLoginBroker, CGeneral.sLoginLocationId });

            lstEvts.Clear();
            // The same reply with bse_cm in place of ncx_fo raises no event.
            oCB.Notify(Replied(new WrpMsg(), Msg(54036, "ADMIN", 64056, "BRK7"), Msg(63001, "bse_cm", 64027, "X")), null, null);
            Assert.Empty(lstEvts);
            oCB.Notify(Replied(Msg(32766, "Unknown user.")), null, null);
            Assert.Equal(new[] { "Exception:[GetUserInfoCB.Notify]: Unknown user." }, lstEvts);
        }

        [Fact]
        public void TrdReconAdptrNcxFoCBReportsSentOrError()
        {
            List<string> lstEvts = new List<string>();
            TrdReconAdptrNcxFoCB oCB = new TrdReconAdptrNcxFoCB();
            oCB.CBEvent += (c, t, m) => lstEvts.Add(t + ":" + m);
            // An empty code message reports "Request Sent" as Output; a code message reports its
            // text as Error.
            oCB.Notify(Replied(new WrpMsg()), null, null);
            oCB.Notify(Replied(Msg(32766, "No adapter")), null, null);
            Assert.Equal(new[] { "Output:[TrdReconAdptrNcxFoCB]: Request Sent", "Error:[TrdReconAdptrNcxFoCB]: No adapter" }, lstEvts);
        }

        /// <summary>
        /// Only the fill id, side, instrument and stamp vary, so two expected lines differ only in
        /// the fields that come from them.
        /// </summary>
        internal static WrpMsg Fill(string sFillId, string sSide, string sInstrument, string sStamp)
        {
            return Msg(63001, "ncx_fo", 20001, "fill", 12003, sSide, 49238, "EO1", 64013, "EXU1", 10311, sFillId,
                10307, "512300", 10308, "10", 10310, "14-Dec-2026", 10309, "10:15:01", 54056, "C", 10332, "BRK1",
                3, "GOLDM", 63100, "GOLDM26DECFUT", 46002, "1483142400", 63006, "CE", 10106, sInstrument,
                54001, "ACC1", 64027, "LOC1", 66, "520000", 54106, "1", 45048, "RL", 54026, sStamp);
        }

        [Fact]
        public void TomMsgHistWatcherWritesFillsAfterAReconHeader()
        {
            string sDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(sDir);
            TomMsgHistWatcher oWatcher = new TomMsgHistWatcher();
            // The watcher reads these shared static flags, so they are reset: no per-fill files,
            // no recon header seen yet, no stamp.
            CGeneral.bFPT = false;
            CGeneral.bReconHdrReceived = false;
            CGeneral.sReconUsecsNcxFo = "";
            // The static writer fields are the ones the watcher writes to. Disposing them at the
            // end of the block flushes the lines so they can be read back.
            using (CGeneral.fsTrdNcxFo = new FileStream(sDir + "trades.txt", FileMode.Create))
            using (CGeneral.swTrdNcxFo = new StreamWriter(CGeneral.fsTrdNcxFo)) {
                // This fill comes before the recon header and is not written. The trailer after F1
                // adds no line either, so the file holds only F1.
                oWatcher.Notify(Fill("F0", "B", "FUTCOM", "5"), "sock");
                oWatcher.Notify(Msg(20008, "recon header"), "sock");
                oWatcher.Notify(Fill("F1", "B", "FUTCOM", "7"), "sock");
                oWatcher.Notify(Msg(20008, "recon trailer"), "sock");
            }
            // Side B is written as 1 and the price 512300 as 5123.00. A FUTCOM line leaves the
            // strike and option type as " ".
            Assert.Equal(new[] { "F1,11,FUTCOM,GOLDM,31Dec2026, , ,GOLDM26DECFUT,1,RL,1,EXU1,0,1,10,5123.00,1,ACC1,BRK1,OPEN,UNCOVER,"
                + "14 DEC 2026 10:15:01,14 DEC 2026 10:15:01,EO1, ,LOC1" }, File.ReadAllLines(sDir + "trades.txt"));
            // The saved stamp is the one from F1, the fill written after the header.
            Assert.Equal("7", CGeneral.sReconUsecsNcxFo);

            CGeneral.bFPT = true;
            CGeneral.sOutputPath = sDir;
            // With bFPT set, each fill goes to a file of its own under sOutputPath, named by day,
            // side code and fill id. For this sell O2 the side code is 2.
            oWatcher.Notify(Fill("O2", "S", "OPTFUT", "8"), "sock");
            string sFile = sDir + "NCX_FO_TRADE_" + DateTime.Now.ToString("dd_MM_yyyy") + "_2_O2.txt";
            Assert.Equal(new[] { "O2,11,OPTFUT,GOLDM,31Dec2026,5200.00,CE,GOLDM26DECFUT,1,RL,1,EXU1,0,2,10,5123.00,1,ACC1,BRK1,OPEN,UNCOVER,"
                + "14 DEC 2026 10:15:01,14 DEC 2026 10:15:01,EO1, ,LOC1" }, File.ReadAllLines(sFile));
        }
    }
}

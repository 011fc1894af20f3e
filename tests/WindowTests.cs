/*
 * End-to-end tests of sellalin's windows. Each test starts a DeviceRun, then an AppRun whose
 * config points MML_LOC_BROK_ADDR at the DeviceRun's sAddr. Each test then drives the forms by
 * name through Driver and checks the program's log, config and output files. Driver's Click only
 * posts the click, so the tests do not act on its return. They wait on log lines with WaitLog, or
 * on the program's end with Ended.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace sellalin.Tests
{
    /// <summary>
    /// sellalin's window jobs, each started as sellalin.exe against the device stand-in.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// Returns once the click is posted, before the login is handled; callers wait for a log
        /// line to learn the outcome.
        /// </summary>
        private static void Login(Driver oApp, string sId, string sPassword)
        {
            oApp.SetText("frmLogin", "txtLoginId", sId);
            oApp.SetText("frmLogin", "txtPassword", sPassword);
            oApp.Click("frmLogin", "cmdOk");
        }

        /// <summary>
        /// The program names the trade file by the current day, so the expected path is built the
        /// same way when the test runs.
        /// </summary>
        private static string TradeFile(AppRun oRun)
        {
            return Path.Combine(oRun.sDir, "Files", "Output", "NCX_FO_TRADE_" + DateTime.Now.ToString("dd_MM_yyyy") + ".txt");
        }

        [Fact]
        public void AdminStartsLogsInReconcilesCapturesFollowsTheLinkAndShutsDown()
        {
            using (DeviceRun oDevice = new DeviceRun())
            using (AppRun oRun = new AppRun(oDevice.sAddr)) {
                // No arguments, so the program takes the normal start path: engines first, then
                // the login form.
                Driver oApp = oRun.Start();
                // WaitLog returns the whole log at the moment the text shows up, so the asserts
                // below check lines logged before the login.
                string sLog = oApp.WaitLog("Waiting for login...");
                Assert.True(Directory.Exists(Path.Combine(oRun.sDir, "Files", "Output")));
                Assert.Contains("MML_LOC_BROK_ADDR: " + oDevice.sAddr, sLog);
                Assert.Contains("Output streams initialized.", sLog);
                foreach (string sEngine in new[] { "REQ", "ORD", "FIXC" }) {
                    Assert.Contains("[sellalin__" + sEngine + "]: OPENED", sLog);
                }

                Login(oApp, "ADMIN1", "admin123");
                // The recon trailer is awaited because the trade file below is complete only after
                // it.
                sLog = oApp.WaitLog("Recon Trailer Received.");
                Assert.True(oApp.LoginSuccess());
                Assert.Contains("Login success.", sLog);
                Assert.Contains("Subscribing To Admin-level Orders/Trades", sLog);
                Assert.Contains("Sending OVERALL recon request for Broker: BRK1 (Last Stamp: '')", sLog);
                Assert.Contains("[TrdReconAdptrNcxFoCB]: Request Sent", sLog);
                Assert.Contains("Ready.", sLog);
                // ReadShared is needed because the program still holds the trade file open; the
                // test checks only the first column of each line, in file order.
                Assert.Equal(new[] { "F1001", "F1002", "O1003", "O1004" }, oApp.ReadShared(TradeFile(oRun)).Select(l => l.Split(',')[0]));

                // Two reconnects before either MID recon has ended: each request's end is logged.
                oApp.ReportFIXCOpened(2);
                // Three sends are expected: one for the OVERALL recon at login and one for each of
                // the two reports. Counting by regex waits until all three are logged, not just
                // the first.
                Assert.True(SpinWait.SpinUntil(() => Regex.Matches(oApp.Log(), @"NcxFoCB\]: Request Sent").Count == 3, 10000), oApp.Log());

                // The FIXC link is expected to break with the restart. The MID request that
                // follows carries the non-empty stamp '1000004', unlike the empty stamp sent at
                // login.
                oDevice.Restart();
                oApp.WaitLog("[sellalin__FIXC]: BROKEN");
                oApp.WaitLog("Sending MID recon request for Broker: BRK1 (Last Stamp: '1000004')");

                oApp.CloseMain();
                Assert.True(oApp.Ended(20000));
                Assert.EndsWith("End." + Environment.NewLine, oApp.Log());
                // Opening with FileShare.None throws while any handle is still open, so this step
                // proves the program closed the trade file at shutdown.
                File.Open(TradeFile(oRun), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
            }
        }

        [Fact]
        public void WrongPasswordStaysThenDealerLogsInWithoutReconAndHidesToTheTray()
        {
            using (DeviceRun oDevice = new DeviceRun())
            using (AppRun oRun = new AppRun(oDevice.sAddr)) {
                Driver oApp = oRun.Start();
                Login(oApp, "DEALER1", "nope");
                // After a rejected password the login form stays open and no login is recorded, so
                // the same form can be used again.
                oApp.WaitLog("Login failed: 1001 ~ Invalid login id or password.");
                Assert.True(oApp.IsOpen("frmLogin"));
                Assert.False(oApp.LoginSuccess());

                Login(oApp, "DEALER1", "dealer123");
                string sLog = oApp.WaitLog("Ready.");
                Assert.Contains("Subscribing To Dealer-level Orders/Trades", sLog);
                // These log lines show that a non-admin user skips the recon step altogether.
                Assert.Contains("Login User-Type is NOT ADMIN. Recon skipped.", sLog);
                Assert.DoesNotContain("recon request", sLog);

                oApp.Hide();
                Assert.False(oApp.IsOpen("frmConsole"));
                // ClickMenu reads the private menu field by reflection, so the name must match the
                // form's field exactly.
                oApp.ClickMenu("frmConsole", "mnuCntxtRestore");
                Assert.True(oApp.IsOpen("frmConsole"));
            }
        }

        [Fact]
        public void CancelClosesTheProgram()
        {
            using (DeviceRun oDevice = new DeviceRun())
            using (AppRun oRun = new AppRun(oDevice.sAddr)) {
                Driver oApp = oRun.Start();
                oApp.Click("frmLogin", "cmdCancel");
                // The program ends only after the message box is answered, which is why
                // CloseMessageBox comes before Ended.
                Assert.Equal("Login Failed!", oApp.CloseMessageBox());
                Assert.True(oApp.Ended(20000));
                Assert.Contains("User cancelled login", oApp.Log());
            }
        }

        [Fact]
        public void TwoFactorUserAnswersTheQuestions()
        {
            using (DeviceRun oDevice = new DeviceRun())
            using (AppRun oRun = new AppRun(oDevice.sAddr)) {
                Driver oApp = oRun.Start();
                Login(oApp, "TWOFA1", "twofa123");
                oApp.WaitLog("Waiting for user to submit 2FA answers...");
                // The question labels are filled from the login reply before the answers are
                // submitted.
                Assert.Equal("Name of your first school?", oApp.GetText("frmLogin", "lblQn1"));
                Assert.Equal("Your favourite colour?", oApp.GetText("frmLogin", "lblQn2"));
                oApp.SetText("frmLogin", "txtAns1", "hillside");
                oApp.SetText("frmLogin", "txtAns2", "blue");
                oApp.Click("frmLogin", "cmdSubmitAnswers");
                oApp.WaitLog("Login success.");
                Assert.True(oApp.LoginSuccess());
            }
        }

        [Fact]
        public void SavedLoginLogsInByItselfNextTime()
        {
            using (DeviceRun oDevice = new DeviceRun())
            using (AppRun oRun = new AppRun(oDevice.sAddr)) {
                Driver oApp = oRun.Start();
                oApp.Check("frmLogin", "chkSaveAutoLogin");
                Login(oApp, "DEALER1", "dealer123");
                oApp.WaitLog("Ready.");
                // With the save box checked, the id is written to the config as plain text and the
                // password in encrypted form; DecryptStr has to reverse it.
                Assert.Equal("DEALER1", oRun.GetSetting("LOGIN_ID"));
                Assert.Equal("dealer123", CGeneral.DecryptStr(oRun.GetSetting("LOGIN_PASSWORD")));
                oApp.CloseMain();
                Assert.True(oApp.Ended(20000));

                // A second Start on the same AppRun unloads the first domain and sleeps a second,
                // so this run gets a log of its own. It logs in with no form input.
                oApp = oRun.Start();
                Assert.Contains("Attempting auto-login...", oApp.WaitLog("Ready."));
                Assert.True(oApp.LoginSuccess());
            }
        }

        [Fact]
        public void DBPwdWindowSavesOrCancels()
        {
            // The address points at a port with nothing behind it and no DeviceRun is started; the
            // /dbpwd run is not expected to need the link.
            using (AppRun oRun = new AppRun("127.0.0.1:1")) {
                Driver oApp = oRun.Start("/dbpwd");
                oApp.SetText("frmDBPwd", "txtLoginId", "dbuser");
                oApp.SetText("frmDBPwd", "txtPassword", "dbsecret");
                oApp.Click("frmDBPwd", "cmdOk");
                Assert.Equal("DB Pwd Settings!", oApp.CloseMessageBox());
                Assert.True(oApp.Ended(20000));
                Assert.Equal("dbuser", oRun.GetSetting("TP_DB_USER_ID"));
                Assert.Equal("dbsecret", CGeneral.DecryptStr(oRun.GetSetting("TP_DB_PASSWORD")));

                // The config is saved as text first so that the cancel path can be checked to
                // leave it unchanged.
                string sConfig = File.ReadAllText(oRun.ConfigFile);
                oApp = oRun.Start("/dbpwd");
                oApp.SetText("frmDBPwd", "txtLoginId", "other");
                oApp.Click("frmDBPwd", "cmdCancel");
                oApp.CloseMessageBox();
                Assert.True(oApp.Ended(20000));
                Assert.Equal(sConfig, File.ReadAllText(oRun.ConfigFile));
                // The cancel run is expected never to log "Created engine".
                Assert.DoesNotContain("Created engine", oApp.Log());
            }
        }
    }
}

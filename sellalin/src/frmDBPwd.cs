/*
 * Collects a database user name and password and stores both through ConfigSettings, passing the
 * password through CGeneral.EncryptStr first. The form shows no result itself; each step is
 * reported to the owner through StatusEvent as a two-element array of event type and message.
 * Shown puts focus in the user box, Save runs SetDBPwd, and Cancel only raises an event.
 */
using System;
using System.Windows.Forms;

namespace sellalin
{
    public partial class frmDBPwd : Form
    {
        internal delegate void StatusHandler(string[] saEvtMsg);
        /// <summary>
        /// Starts with an empty handler, so raising the event with no subscriber does not throw.
        /// </summary>
        internal event StatusHandler StatusEvent = (saEvtMsg) => { };

        string sLogWindowTag = "[DB Pwd window]: ";

        public frmDBPwd()
        {
            InitializeComponent();

            Shown += frmDBPwd_Shown;
            FormClosing += frmDBPwd_FormClosing;
        }

        /// <summary>
        /// The user id is written before the password, so if encryption or the second write throws,
        /// the user id may already be stored while the catch reports "Exception".
        /// </summary>
        void SetDBPwd()
        {
            StatusEvent(new string[] { "Info", "Saving DB Pwd..." });
            try
            {
                ConfigSettings.WriteSetting("TP_DB_USER_ID", txtLoginId.Text);
                ConfigSettings.WriteSetting("TP_DB_PASSWORD", CGeneral.EncryptStr(txtPassword.Text));
                StatusEvent(new string[] { "OK", sLogWindowTag + "Password saved." });
            }
            catch (Exception ex)
            {
                StatusEvent(new string[] { "Exception", sLogWindowTag + "Exception: " + ex.Message });
            }
        }

        private void frmDBPwd_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void frmDBPwd_Shown(object sender, EventArgs e)
        {
            // The cursor is put back to Default after the try block, because the catch handles any
            // error and control always reaches that line.
            Cursor = Cursors.AppStarting;

            try
            {
                StatusEvent(new string[] { "Info", sLogWindowTag + "Waiting for user to set DB Pwd..." });

                txtLoginId.Focus();

            }
            catch (Exception ex)
            {
                StatusEvent(new string[] { "InitException", sLogWindowTag + "Failed to show DB Pwd Window: " + ex.Message });
            }

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// user clicked OK button, everything is done here!
        /// </summary>
        private void cmdOk_Click(object sender, EventArgs e)
        {
            SetDBPwd();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // Cancel uses the "Exception" event type rather than a type of its own.
            StatusEvent(new string[] { "Exception", sLogWindowTag + "User cancelled operation" });
        }
    }
}

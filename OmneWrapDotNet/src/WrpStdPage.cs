using System;

using com.omnesys.omne.om;
using com.omnesys.omne.ose;
using com.omnesys.omne.divdns;
using com.omnesys.omne.@base;
using com.omnesys.omne.intf;

namespace OmneWrapDotNet
{
    /// <summary>
    /// Standard page that implements OseStdPage.
    /// </summary>
    public class WrpStdPage : OseStdPage
    {
        /// <summary>
        /// The admin socket is the part of the device name before the first colon, and field 0 of
        /// the read message names the service.
        /// </summary>
        public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
        {
            string sDDAdminSock = sDeviceName.Split(new char[] {':'})[0];
            string sSrvcName = oReadNM.OMgetDataString(0, 0);

            WrpMsg oWrpReadMsg = Wrapper.OMNMToWrpMsg(oReadNM);
            WrpResponseMessage oResp = new WrpResponseMessage(oWriteMsg);

            // Requests for a service with no registered page are dropped with no reply written.
            object o = Wrapper.GetPageInstance(sDDAdminSock, sSrvcName);
            if (o == null) {
                return;
            }
            // Late binding: the page only needs a public method named Notify, not a shared
            // interface; an ambiguous overload throws here, outside the try.
            System.Reflection.MethodInfo mi = o.GetType().GetMethod("Notify");
            if (mi == null) {
                return;
            }
            try {
                // An exception from the page is handed on to the engine, so the request ends with
                // an error instead of the response as written so far.
                mi.Invoke(o, new object[] {oWrpReadMsg, sDDAdminSock, sSrvcName, oResp});
            } catch (System.Reflection.TargetInvocationException ex) { throw new Exception("[" + this.GetType().Name + ".OMrunPage]: " + ex.InnerException.Message); }
        }
    }
} // end namespace

/*
 * Holds the connection for the FIXC engine and, once login data is known, subscribes to
 * order/trade history. Connect needs sDevice and sDDType set first: it builds the admin socket
 * name APP_NAME + "__FIXC", maps sDDType to a connection type and creates oEngine.
 * PlaceSubscriptions uses that oEngine and CGeneral's login fields. RegisterRequests only reports
 * that nothing is needed. Failures inside the try blocks are rethrown as a new Exception holding
 * only a "[EngFIXCMethodName]: " tag plus the original message.
 */
using OmneWrapDotNet;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace sellalin
{
	static class EngFIXC
	{
		internal const string ENG_TYPE = "FIXC";
		internal const string CNF_KEY_DD = "DD_FIXC";
		internal const string CNF_KEY_DD_TYPE = "DD_FIXC_TYPE";

		internal static string sDevice;
		internal static string sAdmSock;
		internal static string sDDType;
		internal static WrpCnnType oWrpCnnType;
		internal static WrpEngine oEngine;

		private static string sLogClassName = "EngFIXC";

		#region Events

		/// <summary>
		/// The empty default delegate lets the class raise status events with no subscriber
		/// attached.
		/// </summary>
		internal static event StatusHandler StatusEvent = delegate { };

		internal delegate void StatusHandler(string sStatusType, string sStatusMsg);

		#endregion

		#region Methods called by external code

		/// <summary>
		/// Exceptions from CreateEngine or from a status handler are not caught here and reach the
		/// caller.
		/// </summary>
		internal static void Connect()
		{
			sAdmSock = CGeneral.APP_NAME + "__" + ENG_TYPE;
			oWrpCnnType = CGeneral.GetWrpCnnType(sDDType);
			StatusEvent("Info", "Creating engine: " + sDevice + CGeneral.sLogNewLine +
				"AdminSock: " + sAdmSock + CGeneral.sLogNewLine +
				"CnnType: " + sDDType);
			oEngine = Wrapper.CreateEngine(sDevice, sAdmSock, oWrpCnnType);
			StatusEvent("Output", "Engine created: " + sDevice + CGeneral.sLogNewLine +
				"AdminSock: " + sAdmSock + CGeneral.sLogNewLine +
				"CnnType: " + sDDType);
		}
		internal static void PlaceSubscriptions()
		{
			try
			{
				StatusEvent("Info", "Placing subscriptions on: " + sDevice + "...");

				// Only the exact text "ADMIN" picks the admin subscriptions; any other user type,
				// including empty, gets the dealer ones.
				if (CGeneral.sUserType == "ADMIN")
				{
					SubsTomMsgHistAdmin();
				}
				else
				{
					SubsTomMsgHistDealer();
				}

				StatusEvent("Output", "Done.");
			}
			catch (Exception e)
			{
				throw new Exception("[" + sLogClassName + "PlaceSubscriptions]: " + e.Message);
			}
		}
		internal static void RegisterRequests()
		{
			try
			{
				StatusEvent("Info", "Registering requests on: " + sDevice + "...");

				StatusEvent("Info", "   None required for this instance.");

				StatusEvent("Output", "Done.");
			}
			catch (Exception e)
			{
				throw new Exception("[" + sLogClassName + "RegisterRequests]: " + e.Message);
			}
		}

		#endregion

		#region Subscribers

		/// <summary>
		/// Subscribes twice with one shared watcher, keyed by side "B" and then "S", each paired
		/// with field 64056 set to the login broker.
		/// </summary>
		private static void SubsTomMsgHistAdmin()
		{
			string sData = "   Subscribing To Admin-level Orders/Trades: " + CGeneral.sLogNewLine +
				"      [ 12003 1 'B' 64056 1 " + CGeneral.sLoginBroker + " ]" + CGeneral.sLogNewLine +
				"      [ 12003 1 'S' 64056 1 " + CGeneral.sLoginBroker + " ]";
			StatusEvent("Info", sData);

			TomMsgHistWatcher oWatcher = new TomMsgHistWatcher();
			List<int> iMmlIdList = new List<int> { 12003, 64056 };
			List<string> sKeyList = new List<string> { "B", CGeneral.sLoginBroker };
			oEngine.Subscribe(iMmlIdList, sKeyList, oWatcher);
			sKeyList = new List<string> { "S", CGeneral.sLoginBroker };
			oEngine.Subscribe(iMmlIdList, sKeyList, oWatcher);
		}
		/// <summary>
		/// Same pattern as the admin case, but field 31003 is keyed to the login id, so only this
		/// dealer's buy and sell records match.
		/// </summary>
		private static void SubsTomMsgHistDealer()
		{
			string sData = "   Subscribing To Dealer-level Orders/Trades: " + CGeneral.sLogNewLine +
				"      [ 12003 1 'B' 31003 1 " + CGeneral.sLoginId + "  ]" + CGeneral.sLogNewLine +
				"      [ 12003 1 'S' 31003 1 " + CGeneral.sLoginId + "  ]";
			StatusEvent("Info", sData);

			TomMsgHistWatcher oWatcher = new TomMsgHistWatcher();
			List<int> iMmlIdList = new List<int> { 12003, 31003 };
			List<string> sKeyList = new List<string> { "B", CGeneral.sLoginId };
			oEngine.Subscribe(iMmlIdList, sKeyList, oWatcher);
			sKeyList = new List<string> { "S", CGeneral.sLoginId };
			oEngine.Subscribe(iMmlIdList, sKeyList, oWatcher);
		}

		#endregion
	}
}

/*
 * Holds the connection for the REQ engine. Connect needs sDevice and sDDType set first and creates
 * oEngine with the admin socket name APP_NAME + "__REQ". PlaceSubscriptions and RegisterRequests
 * only report status, because this engine needs neither. Any failure in them is rethrown with an
 * "[EngREQMethodName]: " tag and only the original message.
 */
using OmneWrapDotNet;
using System;

namespace sellalin
{
	static class EngREQ
	{
		internal const string ENG_TYPE = "REQ";
		internal const string CNF_KEY_DD = "DD_REQ";
		internal const string CNF_KEY_DD_TYPE = "DD_REQ_TYPE";

		internal static string sDevice;
		internal static string sAdmSock;
		internal static string sDDType;
		internal static WrpCnnType oWrpCnnType;
		internal static WrpEngine oEngine;

		private static string sLogClassName = "EngREQ";

		#region Events

		internal static event StatusHandler StatusEvent = delegate { };

		internal delegate void StatusHandler(string sStatusType, string sStatusMsg);

		#endregion

		#region Methods called by external code

		/// <summary>
		/// CreateEngine or status-handler exceptions are left to the caller.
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

				StatusEvent("Info", "   None required for this instance.");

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
	}
}

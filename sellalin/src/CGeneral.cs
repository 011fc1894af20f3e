using OmneWrapDotNet;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace sellalin
{
	static partial class CGeneral
	{
		/// <summary>
		/// Feeds the engines' admin socket names, the config file name and the encryption password,
		/// so changing it makes strings already produced by EncryptStr undecryptable.
		/// </summary>
		internal const string APP_NAME = "sellalin"; //change this if required

		//values of MmlMask: 0 to 32767 (in binary: 000000000000000 to 111111111111111)
		internal const int MNM_TRADE_DATE = 16;		//binary: 000000000010000
		internal const int MNM_BID_SIZE = 30;		//binary: 000000000011110
		internal const int MNM_TRADE_VOLUME = 32;	//binary: 000000000100000
		internal const int MNM_EXPIRATION_DATE = 67;//binary: 000000001000011
		/// <summary>
		/// Used by GetCodeMsgString as the field id whose repeated values are read from a message.
		/// </summary>
		internal const int MNM_RESPONSE_CODE = 32766;//binary: 111111111111110

		#region Display

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		private const int EM_SETEVENTMASK = 1093;
		/// <summary>
		/// One saved mask for the whole program, so BeginControlUpdate and EndControlUpdate must be
		/// paired and not overlapped across two controls, or the first mask is overwritten.
		/// </summary>
		private static IntPtr OldEventMask;

		/// <summary>
		/// Starting with an empty delegate lets FireStatusEvent invoke the event with no null check
		/// even when nothing has subscribed.
		/// </summary>
		internal static event StatusHandler StatusEvent = delegate { };

		/// <summary>
		/// Sets the non-public DoubleBuffered property through reflection, because DataGridView
		/// does not expose it publicly.
		/// </summary>
		internal static void DoubleBuffered(this DataGridView dgv, bool setting)
		{
			Type dgvType = dgv.GetType();
			System.Reflection.PropertyInfo pi = dgvType.GetProperty("DoubleBuffered",
				System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			pi.SetValue(dgv, setting, null);
		}

		#endregion

		#region Encryption

		/// <summary>
		/// Null or empty input is returned unchanged, so EncryptStr of "" yields "". Otherwise the
		/// output is the padded ciphertext, a whole number of 16-byte blocks.
		/// </summary>
		private static byte[] EncryptBytes(byte[] ba)
		{
			if (ba == null || ba.Length == 0)
				return ba;

			byte[] encrypted;

			//placeholder values
			byte[] passSuffixBytes = new byte[] { 0x50, 0x41, 0x53, 0x53, 0x2D, 0x50, 0x4C, 0x41, 0x43, 0x45, 0x48, 0x44 };
			byte[] saltBytes = new byte[] { 0x53, 0x41, 0x4C, 0x54, 0x2D, 0x50, 0x4C, 0x41, 0x43, 0x45, 0x48, 0x44 };
			// The password is APP_NAME followed by the UTF-8 text of the fixed suffix bytes, and
			// DecryptBytes rebuilds the same value.
			byte[] passBytes = Encoding.UTF8.GetBytes(APP_NAME + Encoding.UTF8.GetString(passSuffixBytes));

			Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(
				passBytes,
				saltBytes,
				1000
			);

			using (Rijndael rijndael = Rijndael.Create())
			{
				// GetBytes continues from where the last call stopped, so the key takes the first
				// 32 derived bytes and the IV the next 16. DecryptBytes must ask in this same
				// order.
				rijndael.Key = key.GetBytes(256 / 8);	//this should be this size
				rijndael.IV = key.GetBytes(128 / 8);	//this should be this size

				using (MemoryStream encryptStream = new MemoryStream())
				{
					using (CryptoStream cs = new CryptoStream(encryptStream, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
					{
						cs.Write(ba, 0, ba.Length);
						cs.FlushFinalBlock();
					}
					encrypted = encryptStream.ToArray();
				}
			}

			return encrypted;
		}

		/// <summary>
		/// Mirrors EncryptBytes step for step, so any change to the password, salt, iteration count
		/// or GetBytes order must be made in both. Input that was not produced by EncryptBytes
		/// fails the padding check at FlushFinalBlock and throws.
		/// </summary>
		private static byte[] DecryptBytes(byte[] ba)
		{
			if (ba == null || ba.Length == 0)
				return ba;

			byte[] decrypted;

			//placeholder values
			byte[] passSuffixBytes = new byte[] { 0x50, 0x41, 0x53, 0x53, 0x2D, 0x50, 0x4C, 0x41, 0x43, 0x45, 0x48, 0x44 };
			byte[] saltBytes = new byte[] { 0x53, 0x41, 0x4C, 0x54, 0x2D, 0x50, 0x4C, 0x41, 0x43, 0x45, 0x48, 0x44 };
			byte[] passBytes = Encoding.UTF8.GetBytes(APP_NAME + Encoding.UTF8.GetString(passSuffixBytes));

			Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(
				passBytes,
				saltBytes,
				1000
			);

			using (Rijndael rijndael = Rijndael.Create())
			{
				rijndael.Key = key.GetBytes(256 / 8);	//this should be this size
				rijndael.IV = key.GetBytes(128 / 8);	//this should be this size

				using (MemoryStream decryptStream = new MemoryStream())
				{
					using (CryptoStream cs = new CryptoStream(decryptStream, rijndael.CreateDecryptor(), CryptoStreamMode.Write))
					{
						cs.Write(ba, 0, ba.Length);
						cs.FlushFinalBlock();
					}
					decrypted = decryptStream.ToArray();
				}
			}

			return decrypted;
		}

		#endregion

		#region Logging

		internal static string sLogFileName = "";
		internal static FileStream fsLog = null;
		internal static StreamWriter swLog = null;

		/// <summary>
		/// Used inside multi-line log and status text to start each continuation line indented past
		/// the timestamp prefix that LogToFile writes.
		/// </summary>
		internal static string sLogNewLine = Environment.NewLine + "                     : ";

		internal static string sMmlLocBrokAddr = "";
		internal static string sMmlLicSrvrAddr = "";
		internal static string sMmlDmnSrvrAddr = "";
		internal static string sMmlLoggerAddr = "";
		internal static string sMmlDomainName = "";
		internal static string sMmlLogType = "";
		internal static string sMmlUser = "";
		internal static string sMmlLoggerFile = "";
		internal static string sMmlFilesDir = "";
		internal static string sMmlSslCertName = "";
		internal static string sMmlSslClntAuthFile = "";
		internal static string sMmlSslClntCertFile = "";
		internal static string sMmlSslClntKeyFile = "";

		internal static string sAutoLoginId = "";
		internal static string sAutoLoginPwd = "";

		internal static string sStartTime = "";
		internal static string sExePath = "";
		internal static string sFilesPath = "";
		internal static string sOutputPath = "";

		internal static bool bFPT = false;
		internal static bool bLoginSuccess = false;
		internal static bool bReconHdrReceived = false;
		internal static string sReconUsecsNcxFo = "";
		/// <summary>
		/// EngFIXC reads sUserType, sLoginBroker and sLoginId to choose and key its subscriptions,
		/// so they must be filled before its PlaceSubscriptions runs.
		/// </summary>
		internal static string sLoginId = "";
		internal static string sUserType = "";
		internal static string sLoginBroker = "";
		internal static string sLoginLocationId = "";

		internal static double dPDTrdNcxFo = 100d;
		internal static FileStream fsTrdNcxFo = null;
		internal static StreamWriter swTrdNcxFo = null;

		internal static void Common_StatusHandler(string sStatusType, string sStatusMsg)
		{
			FireStatusEvent(sStatusType, sStatusMsg);
		}
		/// <summary>
		/// Tags every message with "[CGeneral]: " and swallows any exception a handler throws, so a
		/// failing subscriber cannot break the caller.
		/// </summary>
		internal static void FireStatusEvent(string sEvtType, string sEvtMsg)
		{
			try
			{
				StatusEvent(sEvtType, "[CGeneral]: " + sEvtMsg);
			}
			catch { }
		}
		/// <summary>
		/// Needs swLog and fsLog opened first. If either is null or the write fails, the exception
		/// is swallowed and the line is silently lost. Both are flushed on every call so each line
		/// reaches disk at once.
		/// </summary>
		internal static void LogToFile(string sMsg)
		{
			try
			{
				swLog.WriteLine("[" + DateTime.Now.ToString("yyyyMMdd.HHmmss.fff") + "]: " + sMsg);
				swLog.Flush();
				fsLog.Flush();
			}
			catch { }
		}
		# endregion

		#region Misc. Utility Methods

		/// <summary>
		/// Stops the control from repainting, then clears its event mask by passing zero and keeps
		/// the previous mask in OldEventMask for EndControlUpdate to restore.
		/// </summary>
		internal static void BeginControlUpdate(Control oControl)
		{
			SendMessage(oControl.Handle, 11, IntPtr.Zero, IntPtr.Zero);
			OldEventMask = SendMessage(
				oControl.Handle, EM_SETEVENTMASK, IntPtr.Zero, IntPtr.Zero);
		}
		/// <summary>
		/// Turns repainting back on with wParam 1 and restores the mask saved by the last
		/// BeginControlUpdate.
		/// </summary>
		internal static void EndControlUpdate(Control oControl)
		{
			SendMessage(oControl.Handle, 11, new IntPtr(1), IntPtr.Zero);
			SendMessage(oControl.Handle, EM_SETEVENTMASK, IntPtr.Zero, OldEventMask);
		}

		/// <summary>
		/// Output is Base64 so it can be stored as text. DecryptStr reverses it exactly, but throws
		/// on text that is not valid Base64.
		/// </summary>
		internal static string EncryptStr(string sData)
		{
			return Convert.ToBase64String(EncryptBytes(Encoding.UTF8.GetBytes(sData)));
		}
		internal static string DecryptStr(string sData)
		{
			return Encoding.UTF8.GetString(DecryptBytes(Convert.FromBase64String(sData)));
		}

		/// <summary>
		/// Columns are 1-based and every character of sDel splits on its own. GetCol("a|b|c", "|",
		/// 2) gives "b", and column 4 gives "". iCol must be at least 1, because 0 passes the bound
		/// check, indexes -1 and throws.
		/// </summary>
		internal static string GetCol(string sOrig, string sDel, int iCol)
		{
			string[] sList = sOrig.Split(sDel.ToCharArray());

			int iColZb = iCol - 1;
			if (iColZb <= sList.Length - 1)
			{
				return sList[iColZb];
			}
			else
			{
				return "";
			}
		}
		/// <summary>
		/// Split always returns at least one element, so an empty string counts as 1 column and
		/// "a||b" with "|" counts as 3.
		/// </summary>
		internal static int GetColCount(string sOrig, string sDel)
		{
			string[] sList = sOrig.Split(sDel.ToCharArray());

			return sList.Length;
		}

		/// <summary>
		/// Reads day/month/year. Fewer than three parts, non-numbers or an impossible date are
		/// caught and give false with MinValue. Extra parts are ignored, and a two-digit year stays
		/// as is, so "1/2/21" means year 21.
		/// </summary>
		internal static bool TryParseDateBrit(string sDate, out DateTime dtDate)
		{
			string[] da = sDate.Split('/');

			try
			{
				int iDay = int.Parse(da[0]);
				int iMonth = int.Parse(da[1]);
				int iYear = int.Parse(da[2]);

				dtDate = new DateTime(iYear, iMonth, iDay);
			}
			catch
			{
				dtDate = DateTime.MinValue;
				return false;
			}

			return true;
		}
		/// <summary>
		/// Same as TryParseDateBrit but month first: "1/2/3" is month 1, day 2, whereas
		/// TryParseDateBrit reads it as day 1, month 2.
		/// </summary>
		internal static bool TryParseDateAmer(string sDate, out DateTime dtDate)
		{
			string[] da = sDate.Split('/');

			try
			{
				int iDay = int.Parse(da[1]);
				int iMonth = int.Parse(da[0]);
				int iYear = int.Parse(da[2]);

				dtDate = new DateTime(iYear, iMonth, iDay);
			}
			catch
			{
				dtDate = DateTime.MinValue;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Matching is exact and case-sensitive, and null or any unknown name falls back to NORMAL.
		/// </summary>
		internal static WrpCnnType GetWrpCnnType(string sDDType)
		{
			switch (sDDType)
			{
				case "NORMAL": return WrpCnnType.NORMAL;
				case "COMPRESS": return WrpCnnType.COMPRESS;
				case "SSL": return WrpCnnType.SSL;
				case "COMPSSL": return WrpCnnType.COMPSSL;
				default: return WrpCnnType.NORMAL;
			}
		}

		/// <summary>
		/// Adds whole seconds to the fixed base time, so "3600" gives one hour after it.
		/// Non-numeric, empty or out-of-int-range input counts as 0 and returns the base time
		/// itself.
		/// </summary>
		internal static DateTime GetBOEDate(string sSeconds)
		{
			int iSeconds;
			if (!int.TryParse(sSeconds, out iSeconds))
				iSeconds = 0;

			DateTime dtBaseDate = new DateTime(1970, 1, 1, 5, 30, 0);
			return dtBaseDate.AddSeconds(iSeconds);
		}

		/// <summary>
		/// Joins every value of the response-code field with " ~ ": three values a, b and c give "a
		/// ~ b ~ c". It returns "" when the field is absent or its first value is empty.
		/// </summary>
		internal static string GetCodeMsgString(WrpMsg oCodeMsg)
		{
			string sCode = "";

			int iCount = oCodeMsg.MsgGetDataCount(MNM_RESPONSE_CODE);
			if (iCount > 0 && oCodeMsg.MsgGetDataString(MNM_RESPONSE_CODE, 0) != "")
			{
				for (int i = 0; i < iCount - 1; i++)
				{
					sCode = sCode + oCodeMsg.MsgGetDataString(MNM_RESPONSE_CODE, i) + " ~ ";
				}
				sCode = sCode + oCodeMsg.MsgGetDataString(MNM_RESPONSE_CODE, iCount - 1);
			}

			return sCode;
		}

		internal static void LogReqSent(WrpMsg oReqMsg, string sLogMethodName)
        {
			StringBuilder sbLog = new StringBuilder();
			sbLog.Append(sLogMethodName + "Request Sent: " + sLogNewLine);
			oReqMsg.MsgDump(sbLog);
			LogToFile(sbLog.ToString());
			sbLog.Length = 0;
		}
		internal static void LogBcastReceived(WrpMsg oReadMsg, string sLogMethodName)
        {
			StringBuilder sbLog = new StringBuilder();
			sbLog.Append(sLogMethodName + "Broadcast Received: " + sLogNewLine);
			oReadMsg.MsgDump(sbLog);
			LogToFile(sbLog.ToString());
			sbLog.Length = 0;
		}
		internal static void LogReqReceived(WrpMsg oReadMsg, string sLogMethodName)
        {
			StringBuilder sbLog = new StringBuilder();
			sbLog.Append(sLogMethodName + "Request Received: " + sLogNewLine);
			oReadMsg.MsgDump(sbLog);
			LogToFile(sbLog.ToString());
			sbLog.Length = 0;
		}
		/// <summary>
		/// The dump is taken before sending but written to the log only after SendMsg returns, so a
		/// send that throws leaves no log line.
		/// </summary>
		internal static void SendAndLogResponse(WrpMsg oRespMsg, WrpResponseMessage oResponseMessage, string sLogMethodName)
        {
			StringBuilder sbLog = new StringBuilder();
			sbLog.Append(sLogMethodName + "Sent Response: " + sLogNewLine);
			oRespMsg.MsgDump(sbLog);
			oResponseMessage.SendMsg(oRespMsg);
			LogToFile(sbLog.ToString());
			sbLog.Length = 0;
		}
		/// <summary>
		/// Follows the same order as SendAndLogResponse, and sDevice only labels the log text.
		/// </summary>
		internal static void SendAndLogBcast(WrpMsg oElseMsg, WrpEngine oEngine, string sDevice, string sLogMethodName)
        {
			StringBuilder sbLog = new StringBuilder();
			sbLog.Append(sLogMethodName + "Sent Bcast (Dest: " + sDevice + "): " + sLogNewLine);
			oElseMsg.MsgDump(sbLog);
			oEngine.SendBcast(oElseMsg);
			LogToFile(sbLog.ToString());
			sbLog.Length = 0;
		}

		#endregion

		#region Events

		internal delegate void StatusHandler(string sEvtType, string sEvtMsg);

		#endregion
	}
}

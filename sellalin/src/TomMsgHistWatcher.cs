/*
 * Turns broadcast messages from the wrapper callback into comma-separated trade lines, keeping
 * only supported fill reports that arrive after a recon header. Notify filters each message and
 * dumps it. ProcessBcast then has ParseMsgData copy the message's fields into instance fields, and
 * for the ncx_fo segment ProcessNcxFo recodes and scales those fields and writes one line. That
 * line goes either to its own file, named by BuildOutputFileNameFPT, or to a shared stream held in
 * CGeneral. State is shared through these instance fields and through CGeneral statics, including
 * the recon header flag and the last exchange microsecond value. Inner failures are rethrown with
 * a method prefix and logged once in Notify.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using OmneWrapDotNet;

namespace sellalin
{
    public class TomMsgHistWatcher : IWrpWatchCB 
    {
        /// <summary>
        /// Reused for every message; it holds the text dump of the last message that passed the
        /// filter and is added to exception logs.
        /// </summary>
        StringBuilder sbData = new StringBuilder();
        /// <summary>
        /// Set by ParseMsgData, then overwritten in place by ProcessNcxFo, so after processing they
        /// hold output codes rather than raw message values.
        /// </summary>
        string sBuffer, sMnmExchSeg, sMnmReportType, sMnmCustomerFirm, sMnmFillPrice,
            sMnmFillSize, sMnmFillDate, sMnmFillTime, sMnmTransactionType,
            sMnmStrikePrice, sMnmOptionType, sMnmExpiryDate, sMnmInstrumentName,
            sMnmBookType, sMnmBookTypeName, sMnmFillId, sMnmSymbolName,
            sMnmTradingSymbol, sMnmExchUser, sMnmAccountId, sMnmExecutingBroker,
            sMnmExchOrdId, sMnmLocationId, sMnmExchangeUsecs;
        /// <summary>
        /// Matched by exact, case-sensitive comparison after trimming; each of the seven types has
        /// a code mapping in ProcessNcxFo.
        /// </summary>
        List<string> sltSupportedReportTypes = new List<string>() { "fill", "fill modify", "fill cancel", "fill not modified", "fill not cancelled", "fill giveup", "fill giveup pending" };

        public void Notify(WrpMsg oReadMsg, string sAdminSocket)
        {
            string sMethod = "[" + GetType().Name + ".Notify]: ";
            try
            {
                // Null field values become empty strings so the empty checks below work; these
                // locals hide the same-named fields, which ParseMsgData fills later.
                string sMsgType = (oReadMsg.MsgGetDataString(20008, 0) ?? "").Trim();
                string sMnmExchOrdId = (oReadMsg.MsgGetDataString(49238, 0) ?? "").Trim();
                string sReportType = (oReadMsg.MsgGetDataString(20001, 0) ?? "").Trim();
                string sMnmExchSeg = (oReadMsg.MsgGetDataString(63001, 0) ?? "").Trim();
                string sMnmExchUser = (oReadMsg.MsgGetDataString(64013, 0) ?? "").Trim();

                // Nothing in this class clears the flag, so once any header arrives, later fills
                // keep passing this gate.
                if (sMsgType == "recon header")
                {
                    CGeneral.bReconHdrReceived = true;
                    CGeneral.LogToFile("Recon Header Received.");
                    return;
                }

                if (sMsgType == "recon trailer")
                {
                    CGeneral.LogToFile("Recon Trailer Received.");
                    return;
                }

                // A message is dropped silently unless a header was seen, segment, report type,
                // order id and exchange user are all non-empty, and the report type is listed; for
                // example, a "fill" with no exchange user is ignored.
                if (!(CGeneral.bReconHdrReceived && sMnmExchSeg != "" && sReportType != "" && sMnmExchOrdId != "" && sMnmExchUser != "") || !sltSupportedReportTypes.Contains(sReportType))
                    return;

                // Clears the reused builder so the dump and any exception log show only this
                // message.
                sbData.Length = 0;
                sbData.Append("[Bcast]: ");
                oReadMsg.MsgDump(sbData);

                ProcessBcast(oReadMsg);
            }
            catch (Exception ex)
            {
                // Messages arrive chained, such as "[ProcessBcast]: [ParseMsgData]: ...", and are
                // logged rather than rethrown, so the callback always returns normally.
                CGeneral.LogToFile("[Exception]: " + sMethod + ex.Message + CGeneral.sLogNewLine + sbData.ToString());
            }
        }

        /// <summary>
        /// Each numeric argument is a wrapper field id read as a trimmed string, with missing
        /// values stored as empty strings.
        /// </summary>
        void ParseMsgData(WrpMsg oReadMsg)
        {
            try
            {
                sMnmExchSeg = (oReadMsg.MsgGetDataString(63001, 0) ?? "").Trim();
                sMnmTransactionType = (oReadMsg.MsgGetDataString(12003, 0) ?? "").Trim();
                sMnmReportType = (oReadMsg.MsgGetDataString(20001, 0) ?? "").Trim();
                sMnmExchOrdId = (oReadMsg.MsgGetDataString(49238, 0) ?? "").Trim();
                sMnmFillPrice = (oReadMsg.MsgGetDataString(10307, 0) ?? "").Trim();
                sMnmFillSize = (oReadMsg.MsgGetDataString(10308, 0) ?? "").Trim();
                sMnmFillDate = (oReadMsg.MsgGetDataString(10310, 0) ?? "").Trim();
                sMnmFillTime = (oReadMsg.MsgGetDataString(10309, 0) ?? "").Trim();
                sMnmFillId = (oReadMsg.MsgGetDataString(10311, 0) ?? "").Trim();
                sMnmCustomerFirm = (oReadMsg.MsgGetDataString(54056, 0) ?? "").Trim();
                sMnmExecutingBroker = (oReadMsg.MsgGetDataString(10332, 0) ?? "").Trim();
                sMnmSymbolName = (oReadMsg.MsgGetDataString(3, 0) ?? "").Trim();
                sMnmTradingSymbol = (oReadMsg.MsgGetDataString(63100, 0) ?? "").Trim();
                sMnmExpiryDate = (oReadMsg.MsgGetDataString(46002, 0) ?? "").Trim();
                sMnmOptionType = (oReadMsg.MsgGetDataString(63006, 0) ?? "").Trim();
                sMnmInstrumentName = (oReadMsg.MsgGetDataString(10106, 0) ?? "").Trim();
                sMnmAccountId = (oReadMsg.MsgGetDataString(54001, 0) ?? "").Trim();
                sMnmLocationId = (oReadMsg.MsgGetDataString(64027, 0) ?? "").Trim();
                sMnmStrikePrice = (oReadMsg.MsgGetDataString(66, 0) ?? "").Trim();
                sMnmExchUser = (oReadMsg.MsgGetDataString(64013, 0) ?? "").Trim();
                sMnmBookType = (oReadMsg.MsgGetDataString(54106, 0) ?? "").Trim();
                sMnmBookTypeName = (oReadMsg.MsgGetDataString(45048, 0) ?? "").Trim();
                sMnmExchangeUsecs = (oReadMsg.MsgGetDataString(54026, 0) ?? "").Trim();
            }
            catch (Exception ex)
            {
                throw new Exception("[ParseMsgData]: " + ex.Message);
            }
        }

        /// <summary>
        /// For bse_cm the date goes through DateTime.Parse, which uses the current culture and
        /// throws on text it cannot read, and comes out as year-month-day, so "03-Aug-2021
        /// 12:00:00" gives "2021-08-03". Other segments join GetCol columns 1 to 3 split on "-"
        /// with spaces, upper-casing column 2. An empty date gives "".
        /// </summary>
        string FmtTrdDateForSeg(string sMnmExchSeg, string sDate)
        {
            string sFmtDate = "";
            if (sMnmExchSeg == "bse_cm")
            {
                //03-Aug-2021 12:00:00
                if (!string.IsNullOrEmpty(sDate))
                {
                    DateTime dt = DateTime.Parse(sDate);
                    sFmtDate = dt.Year.ToString() + "-" + dt.Month.ToString().PadLeft(2, '0') + "-" + dt.Day.ToString().PadLeft(2, '0');
                }
            }
            else
            {
                //03 Aug 2021
                if (!string.IsNullOrEmpty(sDate))
                    sFmtDate = CGeneral.GetCol(sDate, "-", 1) + " " + CGeneral.GetCol(sDate, "-", 2).ToUpper() + " " + CGeneral.GetCol(sDate, "-", 3);
            }

            return sFmtDate;
        }

        /// <summary>
        /// The folder comes from DATA_FILE_PATH_&lt;sXS&gt;, falling back to CGeneral.sOutputPath,
        /// and must already exist. With no style setting, sXS "NCX_FO", type "1" and fill "123" on
        /// day 7 of month 3 give NCX_FO_TRADE_07_03_&lt;year&gt;_1_123.txt.
        /// </summary>
        string BuildOutputFileNameFPT(string sXS, string sTransType, string sFillId)
        {
            string sFileName;

            try
            {
                sFileName = (System.Configuration.ConfigurationManager.AppSettings["DATA_FILE_PATH_" + sXS] ?? "").Trim();
                if (string.IsNullOrEmpty(sFileName))
                {
                    sFileName = CGeneral.sOutputPath;
                }

                if (!System.IO.Directory.Exists(sFileName))
                {
                    throw new Exception("Output folder not found: " + sFileName);
                }

                // A backslash is added so the name that follows lands inside the folder.
                if (!sFileName.EndsWith("\\"))
                {
                    sFileName += "\\";
                }

                string sFileNameStyle = (System.Configuration.ConfigurationManager.AppSettings["FILE_NAME_STYLE_" + sXS] ?? "").Trim();
                if (string.IsNullOrEmpty(sFileNameStyle))
                    sFileName += sXS + "_TRADE_" + DateTime.Now.Day.ToString().PadLeft(2, '0') + "_" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "_" + DateTime.Now.Year.ToString() + "_" + sTransType + "_" + sFillId;
                else
                {
                    //'FILE_NAME_STYLE=DT,DD#CON,-#DT,MM#CON,-#DT,YYYY#CON,-#CON,BSE#CON,_#CON,T_1
                    string[] sParts = sFileNameStyle.Split('#');
                    // Style parts are split on '#' and each is "kind,value": DT appends the
                    // current day, month or year for DD, MM or YYYY; CON appends the value
                    // literally; other kinds add nothing.
                    for (int i = 0; i < sParts.Length; i++)
                    {
                        string sPart = sParts[i];
                        switch (CGeneral.GetCol(sPart, ",", 1))
                        {
                            case "DT":
                                {
                                    if (CGeneral.GetCol(sPart, ",", 2) == "DD")
                                        sFileName += DateTime.Now.Day.ToString().PadLeft(2, '0');
                                    if (CGeneral.GetCol(sPart, ",", 2) == "MM")
                                        sFileName += DateTime.Now.Month.ToString().PadLeft(2, '0');
                                    if (CGeneral.GetCol(sPart, ",", 2) == "YYYY")
                                        sFileName += DateTime.Now.Year.ToString();
                                    break;
                                }

                            case "CON":
                                {
                                    sFileName += CGeneral.GetCol(sPart, ",", 2);
                                    break;
                                }
                        }
                    }


                    // Transaction type and fill id always end the name, so each fill gets its own
                    // file unless a fill id repeats.
                    sFileName += "_" + sTransType + "_" + sFillId;
                }

                string sFileExt = (System.Configuration.ConfigurationManager.AppSettings["CUSTOM_FILE_EXT_" + sXS] ?? "").Trim();
                if (string.IsNullOrEmpty(sFileExt))
                    sFileName += ".txt";
                else
                {
                    // A dot is prepended when the configured extension lacks one, so "csv" and
                    // ".csv" behave alike.
                    if (!sFileExt.StartsWith("."))
                        sFileExt = "." + sFileExt;

                    sFileName += sFileExt;
                }

                return sFileName;
            }
            catch (Exception ex)
            {
                // Only the inner message is kept, under this prefix.
                throw new Exception("BuildFileName(): " + ex.Message);
            }
        }

        /// <summary>
        /// Mutates the parsed fields in place, so it must run once per ParseMsgData call. "fill
        /// giveup pending" maps to 11, the same code as "fill".
        /// </summary>
        void ProcessNcxFo()
        {
            if (sMnmReportType == "fill")
                sMnmReportType = "11";
            if (sMnmReportType == "fill modify")
                sMnmReportType = "12";
            if (sMnmReportType == "fill cancel")
                sMnmReportType = "13";
            if (sMnmReportType == "fill not modified")
                sMnmReportType = "15";
            if (sMnmReportType == "fill not cancelled")
                sMnmReportType = "16";
            if (sMnmReportType == "fill giveup")
                sMnmReportType = "17";
            if (sMnmReportType == "fill giveup pending")
                sMnmReportType = "11";

            // Any value other than "C", including an empty one, becomes "2".
            if (sMnmCustomerFirm == "C")
                sMnmCustomerFirm = "1";
            else
                sMnmCustomerFirm = "2";

            // An empty price counts as 0; otherwise it is divided by CGeneral.dPDTrdNcxFo and
            // shown with two decimals, so 250050 with a divisor of 100 gives "2500.50".
            // Non-numeric text throws.
            sMnmFillPrice = (double.Parse(sMnmFillPrice == "" ? "0" : sMnmFillPrice) / CGeneral.dPDTrdNcxFo).ToString("#0.00");
            // Any type other than "B" becomes "2".
            if (sMnmTransactionType == "B")
                sMnmTransactionType = "1";
            else //'S
                sMnmTransactionType = "2";

            sMnmStrikePrice = (double.Parse(sMnmStrikePrice == "" ? "0" : sMnmStrikePrice) / CGeneral.dPDTrdNcxFo).ToString("#0.00");
            // long.Parse throws on an empty or non-numeric expiry, which aborts this fill, and the
            // error reaches Notify's log.
            long llExpirySecs = long.Parse(sMnmExpiryDate);
            llExpirySecs += 315513000; //'add constant
            // The month abbreviation from "ddMMMyyyy" follows the current culture.
            string sFmtExpiryDate = CGeneral.GetBOEDate(llExpirySecs.ToString()).ToString("ddMMMyyyy");
            // Non-option instruments get single spaces, so the strike and option type columns stay
            // in place.
            if (!sMnmInstrumentName.StartsWith("OPT"))
            {
                sMnmStrikePrice = " ";
                sMnmOptionType = " ";
            }

            string sSessionHolidayId = "0";

            // Builds 26 comma-separated fields with no quoting; fields 21 and 22 carry the same
            // date and time, and field values that contain commas would shift later columns.
            sBuffer =
                sMnmFillId + "," + //0
                sMnmReportType + "," +
                sMnmInstrumentName + "," + //2
                sMnmSymbolName + "," +
                sFmtExpiryDate + "," +
                sMnmStrikePrice + "," +
                sMnmOptionType + "," +
                sMnmTradingSymbol + "," +
                sMnmBookType + "," + //8
                sMnmBookTypeName + "," +
                "1," +
                sMnmExchUser + "," +
                sSessionHolidayId + "," + //12
                sMnmTransactionType + "," +
                sMnmFillSize + "," +
                sMnmFillPrice + "," +
                sMnmCustomerFirm + "," + //16
                sMnmAccountId + "," +
                sMnmExecutingBroker + "," +
                "OPEN," +
                "UNCOVER," + //20
                FmtTrdDateForSeg(sMnmExchSeg, sMnmFillDate) + " " + sMnmFillTime + "," + //21
                FmtTrdDateForSeg(sMnmExchSeg, sMnmFillDate) + " " + sMnmFillTime + "," + //22
                sMnmExchOrdId + "," +
                " ," +
                sMnmLocationId;

            // In per-file mode the already recoded type ("1" or "2") goes into the file name, and
            // FileMode.Create overwrites any file with that name. Otherwise the line goes to the
            // shared CGeneral stream, flushed after each line.
            if (CGeneral.bFPT)
            {
                using (FileStream fs = new FileStream(BuildOutputFileNameFPT("NCX_FO", sMnmTransactionType, sMnmFillId), FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine(sBuffer);
                        sw.Flush();
                        fs.Flush();
                    }
                }
            }
            else
            {
                CGeneral.swTrdNcxFo.WriteLine(sBuffer);
                CGeneral.swTrdNcxFo.Flush();
                CGeneral.fsTrdNcxFo.Flush();
            }

            // Updated only after a successful write, so a failed fill leaves the previous value in
            // place.
            CGeneral.sReconUsecsNcxFo = sMnmExchangeUsecs;
        }

        /// <summary>
        /// Every accepted message is parsed, but only ncx_fo produces output; other segments end
        /// here.
        /// </summary>
        void ProcessBcast(WrpMsg oReadMsg)
        {
            try
            {
                ParseMsgData(oReadMsg);
                
                if (sMnmExchSeg == "ncx_fo")
                    ProcessNcxFo();
            }
            catch (Exception ex)
            {
                throw new Exception("[ProcessBcast]: " + ex.Message);
            }
        }
    }
}

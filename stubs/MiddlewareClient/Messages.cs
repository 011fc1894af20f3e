// Stand-in for the middleware's client library (its message side): written for this project from
// the calls OmneWrapDotNet makes, holding only those types and members. Not the maker's code.
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace com.omnesys.omne.om
{
    /// <summary>
    /// A message: fields in the order they were first added, each an ordered list of values.
    /// </summary>
    public class OMNM
    {
        internal readonly List<int> lstKeys = new List<int>();
        internal readonly Dictionary<int, List<byte[]>> dctValues = new Dictionary<int, List<byte[]>>();

        /// <summary>
        /// Boxed ints, empty (never null) for a message without fields.
        /// </summary>
        public ArrayList OMgetFieldList()
        {
            return new ArrayList(lstKeys);
        }

        public int OMgetFieldCount(int iKey)
        {
            List<byte[]> lstVals;
            return dctValues.TryGetValue(iKey, out lstVals) ? lstVals.Count : 0;
        }

        public OMByteBuffer OMgetDataItem(int iKey, int iIndex)
        {
            return new OMByteBuffer(dctValues[iKey][iIndex]);
        }

        /// <summary>
        /// A missing field or index reads as the empty string.
        /// </summary>
        public string OMgetDataString(int iKey, int iIndex)
        {
            if (iIndex < 0 || iIndex >= OMgetFieldCount(iKey)) {
                return "";
            }
            return Encoding.UTF8.GetString(dctValues[iKey][iIndex]);
        }

        /// <summary>
        /// Appends a raw value; null is kept as an empty value.
        /// </summary>
        public void OMaddData(int iKey, byte[] baVal)
        {
            if (!dctValues.ContainsKey(iKey)) {
                lstKeys.Add(iKey);
                dctValues.Add(iKey, new List<byte[]>());
            }
            dctValues[iKey].Add(baVal ?? new byte[0]);
        }

        public void OMaddData(int iKey, OMByteBuffer oBuff)
        {
            OMaddData(iKey, oBuff.OMgetData());
        }

        /// <summary>
        /// The message in its wire form, as OMMessage.OMappendMsg takes it.
        /// </summary>
        public byte[] OMwriteMsg()
        {
            return com.omnesys.omne.omtp.data.OmtpFrame.Encode(this);
        }
    }

    public class OMByteBuffer
    {
        private readonly byte[] baData;

        public OMByteBuffer(byte[] baData)
        {
            this.baData = baData;
        }

        public byte[] OMgetData()
        {
            return baData;
        }
    }

    /// <summary>
    /// One field/value pair of a watch.
    /// </summary>
    public class OMField
    {
        private readonly int iFieldId;
        private readonly string sData;

        internal OMField(int iFieldId, string sData)
        {
            this.iFieldId = iFieldId;
            this.sData = sData;
        }

        public int OMgetFieldId()
        {
            return iFieldId;
        }

        public string OMgetDataString()
        {
            return sData;
        }
    }

    /// <summary>
    /// The outgoing side of a page: each appended message becomes one reply message.
    /// </summary>
    public class OMMessage
    {
        internal readonly List<byte[]> lstMsgs = new List<byte[]>();

        public void OMappendMsg(byte[] baMsg)
        {
            lstMsgs.Add(baMsg);
        }
    }

    /// <summary>
    /// A request sent through an engine and, once answered, its reply.
    /// </summary>
    public class OMRequest
    {
        private readonly string sRequest;
        private readonly List<OMRp> lstRps = new List<OMRp>();
        internal long lId;
        internal com.omnesys.omne.intf.RqCb oCB;
        internal object oContext;

        internal OMRequest(string sRequest)
        {
            this.sRequest = sRequest;
        }

        public string OMgetRequest()
        {
            return sRequest;
        }

        public int OMgetRpCount()
        {
            return lstRps.Count;
        }

        public OMRp OMgetRp(int iIndex)
        {
            return lstRps[iIndex];
        }

        internal void AddRp(OMRp oRp)
        {
            lstRps.Add(oRp);
        }
    }

    public class OMRp
    {
        private readonly OMNM oCodeMsg;
        private readonly ArrayList arrMsgs;

        internal OMRp(OMNM oCodeMsg, ArrayList arrMsgs)
        {
            this.oCodeMsg = oCodeMsg;
            this.arrMsgs = arrMsgs;
        }

        public OMNM OMgetRpCodeMsg()
        {
            return oCodeMsg;
        }

        /// <summary>
        /// The reply messages, each an OMNM.
        /// </summary>
        public ArrayList OMgetRpMsgs()
        {
            return arrMsgs;
        }
    }

    public class OMNEVerse
    {
        internal readonly string sName;

        public OMNEVerse(string sName)
        {
            this.sName = sName;
        }

        public void OMshutdown()
        {
        }
    }
}

namespace com.omnesys.omne.@base
{
    /// <summary>
    /// The middleware's environment: values stored by name, read by the engines.
    /// </summary>
    public static class OMMisc
    {
        private static readonly Dictionary<string, string> dctEnv = new Dictionary<string, string>();

        public static void OMsetEnv(string sName, string sValue)
        {
            lock (dctEnv) {
                dctEnv[sName] = sValue;
            }
        }

        internal static string GetEnv(string sName)
        {
            lock (dctEnv) {
                string sValue;
                return dctEnv.TryGetValue(sName, out sValue) ? sValue : "";
            }
        }
    }
}

namespace com.omnesys.omne.divdns
{
    /// <summary>
    /// A link state change: 2 opened, 3 closed, 4 broken.
    /// </summary>
    public class OMConnectionEvent
    {
        private readonly int iType;

        internal OMConnectionEvent(int iType)
        {
            this.iType = iType;
        }

        public int getType()
        {
            return iType;
        }
    }
}

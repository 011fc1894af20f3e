// Stand-in for the middleware's client library: the wire form of its loopback link to the device,
// written for this project. Each frame is a length-prefixed record of a kind, an id, a name, a
// text and a list of encoded messages; a message is its fields in order, each value
// length-prefixed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using com.omnesys.omne.om;

namespace com.omnesys.omne.omtp.data
{
    public class OmtpFrame
    {
        public string sKind = "";
        public long lId;
        public string sName = "";
        public string sText = "";
        public List<byte[]> lstMsgs = new List<byte[]>();

        public OmtpFrame(string sKind, long lId, string sName, string sText)
        {
            this.sKind = sKind;
            this.lId = lId;
            this.sName = sName ?? "";
            this.sText = sText ?? "";
        }

        public static byte[] Encode(OMNM oNM)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(oNM.lstKeys.Count);
            foreach (int iKey in oNM.lstKeys) {
                List<byte[]> lstVals = oNM.dctValues[iKey];
                bw.Write(iKey);
                bw.Write(lstVals.Count);
                foreach (byte[] baVal in lstVals) {
                    bw.Write(baVal.Length);
                    bw.Write(baVal);
                }
            }
            return ms.ToArray();
        }

        public static OMNM Decode(byte[] baMsg)
        {
            OMNM oNM = new OMNM();
            BinaryReader br = new BinaryReader(new MemoryStream(baMsg));
            int iFields = br.ReadInt32();
            for (int i = 0; i < iFields; i++) {
                int iKey = br.ReadInt32();
                int iVals = br.ReadInt32();
                for (int j = 0; j < iVals; j++) {
                    oNM.OMaddData(iKey, br.ReadBytes(br.ReadInt32()));
                }
            }
            return oNM;
        }

        /// <summary>
        /// Writes the frame in one piece; callers serialise writes to one stream.
        /// </summary>
        public void Write(Stream oStream)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8);
            bw.Write(0);
            bw.Write(sKind);
            bw.Write(lId);
            bw.Write(sName);
            bw.Write(sText);
            bw.Write(lstMsgs.Count);
            foreach (byte[] baMsg in lstMsgs) {
                bw.Write(baMsg.Length);
                bw.Write(baMsg);
            }
            byte[] baFrame = ms.ToArray();
            BitConverter.GetBytes(baFrame.Length - 4).CopyTo(baFrame, 0);
            oStream.Write(baFrame, 0, baFrame.Length);
            oStream.Flush();
        }

        /// <summary>
        /// Reads the next frame; null when the other side closed the link.
        /// </summary>
        public static OmtpFrame Read(Stream oStream)
        {
            byte[] baLen = ReadExactly(oStream, 4);
            if (baLen == null) {
                return null;
            }
            byte[] baFrame = ReadExactly(oStream, BitConverter.ToInt32(baLen, 0));
            if (baFrame == null) {
                return null;
            }
            BinaryReader br = new BinaryReader(new MemoryStream(baFrame), Encoding.UTF8);
            OmtpFrame oFrame = new OmtpFrame(br.ReadString(), br.ReadInt64(), br.ReadString(), br.ReadString());
            int iMsgs = br.ReadInt32();
            for (int i = 0; i < iMsgs; i++) {
                oFrame.lstMsgs.Add(br.ReadBytes(br.ReadInt32()));
            }
            return oFrame;
        }

        private static byte[] ReadExactly(Stream oStream, int iCount)
        {
            byte[] ba = new byte[iCount];
            int iRead = 0;
            while (iRead < iCount) {
                int n = oStream.Read(ba, iRead, iCount - iRead);
                if (n <= 0) {
                    return null;
                }
                iRead += n;
            }
            return ba;
        }
    }
}

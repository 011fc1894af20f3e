/*
 * Keeps a message as integer field keys, each with an ordered list of byte-array values, so one
 * key can carry several values. Strings go in and out as UTF-8 on top of the byte-array methods.
 * The readers report missing keys, bad indexes and failures as 0, null or an empty string, while
 * the add and delete methods rethrow errors prefixed with the method name. Wrapper converts
 * between this form and the engine's OMNM in both directions.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace OmneWrapDotNet
{
    /// <summary>
    /// Encapsulates a message.
    /// </summary>
    public class WrpMsg
    {
        #region Declarations
        /// <summary>
        /// Stays null until the first add, and the readers treat that as an empty message.
        /// </summary>
        private Dictionary<int, List<byte[]>> dctData;
        #endregion

        #region Methods
        #endregion

        #region Public methods
        public void MsgAddDataBA(int iKey, byte[] baVal)
        {
            try {
                if (this.dctData == null) {
                    this.dctData = new Dictionary<int, List<byte[]>>();
                }
                if (!this.dctData.ContainsKey(iKey)) {
                    this.dctData.Add(iKey, new List<byte[]>());
                }
                this.dctData[iKey].Add(baVal);
            } catch (Exception ex) { throw new Exception("[MsgAddDataBA]: " + ex.Message); }
        }

        /// <summary>
        /// Stores the UTF-8 bytes, so "é" becomes two bytes in the list. A null string throws from
        /// GetBytes and comes back as "[MsgAddDataString]: ...".
        /// </summary>
        public void MsgAddDataString(int iKey, string sVal)
        {
            try {
                byte[] baVal = System.Text.Encoding.UTF8.GetBytes(sVal);
                MsgAddDataBA(iKey, baVal);
            } catch (Exception ex) { throw new Exception("[MsgAddDataString]: " + ex.Message); }
        }

        /// <summary>
        /// A message that was never added to returns null rather than an empty list, while one
        /// whose fields were all deleted returns an empty list. Keys come in dictionary enumeration
        /// order.
        /// </summary>
        public List<int> MsgGetFields()
        {
            try {
                if (this.dctData == null) {
                    throw new Exception();
                }
                List<int> arrKeys = new List<int>();
                foreach (int key in this.dctData.Keys) {
                    arrKeys.Add(key);
                }
                return arrKeys;
            } catch {
                return null;
            }
        }

        public int MsgGetDataCount(int iKey)
        {
            try {
                if (this.dctData == null) {
                    return 0;
                }
                if (!this.dctData.ContainsKey(iKey)) {
                    return 0;
                }
                return this.dctData[iKey].Count;
            } catch {
                return 0;
            }
        }

        public byte[] MsgGetDataBA(int iKey, int iIndex)
        {
            try {
                if (this.dctData == null) {
                    return null;
                }
                if (!this.dctData.ContainsKey(iKey)) {
                    return null;
                }
                // An index outside the field's list throws inside the try and yields null, so null
                // covers a missing key, a bad index and a stored null alike.
                return this.dctData[iKey][iIndex];
            } catch {
                return null;
            }
        }

        public string MsgGetDataString(int iKey, int iIndex)
        {
            try {
                byte[] baVal = this.MsgGetDataBA(iKey, iIndex);
                if (baVal == null) {
                    return "";
                }
                // Null, empty and missing values all read as "", so the string alone cannot tell
                // them apart.
                if (baVal.Length == 0) {
                    return "";
                }
                return System.Text.Encoding.UTF8.GetString(baVal);
            } catch {
                return "";
            }
        }

        public void MsgDeleteField(int iKey)
        {
            try {
                // With no data ever added, dctData is null, so deleting from a fresh message
                // throws and comes back as "[MsgDeleteField]: ...".
                if (this.dctData.ContainsKey(iKey)) {
                    this.dctData[iKey] = null;
                    this.dctData.Remove(iKey);
                }
            } catch (Exception ex) { throw new Exception("[MsgDeleteField]: " + ex.Message); }
        }


        /// <summary>
        /// Appends the key, a 0 or 1 flag and the string value for each item. Key 5 holding "AB"
        /// and key 7 holding an empty value give "5 1 AB 7 0 ". A key with several values repeats
        /// its number for each one, and an empty message appends nothing.
        /// </summary>
        public void MsgDump(StringBuilder sb)
        {
            try {
                if (this.dctData == null) {
                    return;
                }
                foreach (int iKey in this.dctData.Keys) {
                    if (this.dctData[iKey] == null) {
                        sb.Append(iKey.ToString() + " 0 ");
                    } else {
                        int iCount = this.dctData[iKey].Count;
                        if (iCount == 0) {
                            sb.Append(iKey.ToString() + " 0 ");
                        } else {
                            for (int iIndex = 0; iIndex < iCount; iIndex++) {
                                string sVal = this.MsgGetDataString(iKey, iIndex);
                                if (sVal == "") {
                                    sb.Append(iKey.ToString() + " 0 ");
                                } else {
                                    sb.Append(iKey.ToString() + " 1 " + sVal + " ");
                                }
                            }
                        }
                    }
                }
            } catch { }
        }
        #endregion
    }
} // end namespace

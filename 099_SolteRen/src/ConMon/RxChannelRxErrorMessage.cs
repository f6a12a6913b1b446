/*
 * Turns a bit mask of receive channels in error into a text list when the object is built, and
 * keeps only that text for Description.
 */
using System.Collections.Generic;
using System.Text;

namespace SolteRen.ConMon
{
    public class RxChannelRxErrorMessage
    {
        private string m_description;

        /// <summary>
        /// Bit b of byte i stands for channel i × 8 + b. For example, the bytes {0x05, 0x80} give
        /// "channels : 0, 2, 15". An empty array gives "channels : " with no numbers.
        /// </summary>
        private string BuildDescription(byte[] indices)
        {
            StringBuilder sb = new StringBuilder();

            List<uint> channelsInError = new List<uint>();
            uint currentIndex = 0;
            int arrayIdx = 0;
            for (; arrayIdx < indices.Length; ++arrayIdx) 
            {
                byte byteMask = indices[arrayIdx];
                if (byteMask > 0)
                {
                    for (byte bitIdx = 0; bitIdx < 8; ++bitIdx)
                    {
                        if ((1 << bitIdx & byteMask) != 0)
                        {
                            channelsInError.Add(bitIdx + currentIndex);
                        }
                    }
                }
                // currentIndex moves on by 8 for every byte, including zero bytes, so later bytes
                // keep their correct channel numbers.
                currentIndex += 8;
            }

            sb.Append("channels : ");
            uint[] channelsInErrorList = channelsInError.ToArray();
            uint arrayCount = (uint) channelsInErrorList.Length;
            for (uint index = 0; index < arrayCount; ++index)
            {
                // The comma is added after every channel except the last one.
                sb.AppendFormat("{0}{1}", channelsInErrorList[index], index + 1 < arrayCount ? ", " : "");
            }
            sb.AppendLine();
            return sb.ToString();
        }

        internal RxChannelRxErrorMessage(byte[] indices)
        {
            this.m_description = BuildDescription(indices);
        }

        public string Description()
        {
            return m_description;
        }
    }
}

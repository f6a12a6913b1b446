using System;
using System.Text;
using System.Runtime.InteropServices;

namespace SolteRen.ConMon
{
    /// <summary>
    /// Dante Monitoring packet data
    /// </summary>
    public class MessagePayload
    {
        /// <summary>
        /// Maximum safe payload size for a message not to exceed the Ethernet MTU of 1500 bytes, after subtracting the header overhead.
        /// </summary>
        public static uint MaxStaticSizeBytes
        {
            get
            {
                // 1500 minus 52 gives 1448 bytes.
                return 1500 - 52;
            }
        }

        /// <summary>
        /// Gets the mamimum body size of Dante Control messages.
        /// </summary>
        /// <see cref="SolteRen.ConMon.Client.ControlMessageMaxBodySizeBytes"/>
        public static uint MaxControlSizeBytes
        {
            get
            {
                return Client.ControlMessageMaxBodySizeBytes;
            }
        }

        /// <summary>
        /// Gets the mamimum body size of Dante Monitoring messages.
        /// </summary>
        /// <see cref="SolteRen.ConMon.Client.MonitoringMessageMaxBodySizeBytes"/>
        public static uint MaxMonitoringSizeBytes
        {
            get
            {
                return Client.MonitoringMessageMaxBodySizeBytes;
            }
        }

        /// <summary>
        /// Creates a new Dante Monitoring packet data from the specified byte array.
        /// </summary>
        internal unsafe MessagePayload(byte* data, ushort length)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // The native bytes are copied into a managed array, so the payload does not depend on
            // the native buffer after construction.
            m_data = new byte[length];
            IntPtr native = new IntPtr(data);
            Marshal.Copy(native, m_data, 0, length);
        }

        /// <summary>
        /// Creates a new Dante Monitoring packet data from the specified byte array.
        /// </summary>
        public MessagePayload(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // The caller's array is kept without copying, so later changes to it show in the
            // payload.
            m_data = data;
        }

        /// <summary>
        /// Dante Monitoring packet data
        /// </summary>
        private byte[] m_data;

        /// <summary>
        /// Gets the Dante Monitoring packet data.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return m_data;
            }
        }

        /// <summary>
        /// Gets the length of this Dante Monitoring Packet Data.
        /// </summary>
        public int Length
        {
            get
            {
                return m_data.Length;
            }
        }

        /// <summary>
        /// Gets a human-readable summary of the Monitoring Packet Data.
        /// </summary>
        public override string ToString()
        {
            int length = m_data.Length;

            return "Payload [Length: " + length + "]";
        }

        /// <summary>
        /// Gets the Monitoring payload data as a string.
        /// </summary>
        /// <seealso cref="SolteRen.ConMon.MessagePayload.Data"/>
        public string GetDataAsString()
        {
            StringBuilder dump = new StringBuilder();

            // The counter is one-based; it starts at 1 so the grouping tests fire after every 8th
            // and 32nd byte.
            ushort count = 1;
            foreach (byte b in m_data)
            {
                dump.Append(b.ToString("X2"));
                // Bytes are joined with "|" inside an 8-byte group, groups are split by a space,
                // and a new line starts after every 32 bytes.
                if (count % 8 == 0)
                {
                    if (count % 32 == 0)
                    {
                        dump.AppendLine();
                    }
                    else
                    {
                        dump.Append(" ");
                    }
                }
                else
                {
                    dump.Append("|");
                }

                ++count;
            }

            return dump.ToString();
        }
    }
}

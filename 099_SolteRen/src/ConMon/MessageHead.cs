/*
 * Gives read-only access to the header fields of a ConMon message through a native header pointer
 * that it stores but neither owns nor frees. Each property calls the native getter on every
 * access, so values reflect whatever the pointer refers to at that moment. ToString combines four
 * of these fields into one line.
 */
using System;
using System.Text;

namespace SolteRen.ConMon
{

    public class MessageHead
    {
        /// <summary>
        /// Borrowed pointer: whoever supplied it must keep the header alive for as long as this
        /// object is read.
        /// </summary>
        unsafe conmon_message_head* m_handle;

        internal unsafe MessageHead(conmon_message_head* head)
        {
            m_handle = head;
        }

        public unsafe ushort SequenceNumber
        {
            get
            {
                var sequenceNumber = Module1.conmon_message_head_get_seqnum(m_handle);
                GC.KeepAlive(this);
                return sequenceNumber;
            }
        }

        public unsafe ushort BodySize
        {
            get
            {
                var num = Module1.conmon_message_head_get_body_size(m_handle);
                GC.KeepAlive(this);
                return num;
            }
        }

        public unsafe VendorId VendorId
        {
            get
            {
                VendorId type = new VendorId(Module1.conmon_message_head_get_vendor_id(m_handle));
                GC.KeepAlive(this);
                return type;
            }
        }

        public unsafe DeviceId SourceDeviceId
        {
            get
            {
                DeviceId id = new DeviceId(Module1.conmon_message_head_get_source_id(m_handle));
                GC.KeepAlive(this);
                return id;
            }
        }

        public unsafe ushort SourceProcessId
        {
            get
            {
                var num = Module1.conmon_message_head_get_process_id(m_handle);
                GC.KeepAlive(this);
                return num;
            }
        }


        /// <summary>
        /// Reads four fields through the pointer and gives, for example, "ConMon msg [Src:
        /// &lt;device&gt;][Vndr: &lt;vendor&gt;][Seq: 7][Len: 40]"; SourceProcessId is not
        /// included.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("ConMon msg ")
                .Append("[Src: ")
                .Append(SourceDeviceId)
                .Append("][Vndr: ")
                .Append(VendorId)
                .Append("][Seq: ")
                .Append(SequenceNumber)
                .Append("][Len: ")
                .Append(BodySize)
                .Append("]");
            return builder.ToString();
        }
    }
}

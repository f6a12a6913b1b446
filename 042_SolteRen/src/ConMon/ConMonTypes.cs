/*
 * Managed types for connection-monitoring messages. MessagePayload holds a body as bytes, VendorId
 * is an 8-byte identifier, and TxMessage pairs a vendor id and a payload with a description.
 * AudioInterfaceStatus and ClockingStatus read a native message body once, at construction, and
 * keep a text description of it.
 */
using System;
using System.Linq;
using System.Text;

namespace SolteRen.ConMon
{
	public class MessagePayload
	{
		private byte[] m_data;

		public static UInt32 MaxStaticSizeBytes => 1448;

		public static UInt32 MaxControlSizeBytes => Client.ControlMessageMaxBodySizeBytes;

		public static UInt32 MaxMonitoringSizeBytes => Client.MonitoringMessageMaxBodySizeBytes;

		/// <summary>
		/// Copies exactly length bytes out of native memory, so the payload stays valid after the
		/// buffer is freed. A null pointer throws.
		/// </summary>
		internal unsafe MessagePayload(Byte* data, UInt16 length)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			this.m_data = new byte[length];

			var pData = new IntPtr(data);
			System.Runtime.InteropServices.Marshal.Copy(pData, this.m_data, 0, length);
		}

		/// <summary>
		/// The caller's array is kept, not copied, so later changes to it show through Data and
		/// Length.
		/// </summary>
		public MessagePayload(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			this.m_data = data;
		}


		public byte[] Data => m_data;

		public int Length => m_data.Length;

		public override string ToString()
		{
			var length = m_data.Length;
			return "Payload [Length: " + length + "]";
		}

		/// <summary>
		/// Bytes are written as two hex digits, with "|" between bytes, a space after every eighth
		/// byte and a line break after every 32nd. For example, nine bytes 00 to 08 give
		/// "00|01|02|03|04|05|06|07 08|". Because position is UInt16, after 65535 bytes it wraps
		/// and the grouping restarts.
		/// </summary>
		public string GetDataAsString()
		{
			var sb = new StringBuilder();
			UInt16 position = 1;
			foreach (var d in m_data)
			{
				sb.Append(d.ToString("X2"));
				if (position % 8 == 0)
				{
					if (position % 32 == 0)
					{
						sb.AppendLine();
					}
					else
					{
						sb.Append(" ");
					}
				}
				else
				{
					sb.Append("|");
				}
				++position;
			}

			return sb.ToString();
		}
	}

	/// <summary>
	/// An identifier of exactly LengthInBytes bytes. The managed constructor passes its bytes
	/// through ValidateAndPad with that length.
	/// </summary>
	public class VendorId : ByteArrayId
    {
        public new const ushort LengthInBytes = 8;

		/// <summary>
		/// Static instance built from a native constant.
		/// </summary>
		public static unsafe VendorId Fenrovo = new VendorId(Module1.CONMON_VENDOR_ID_FENROVO);

        internal unsafe VendorId(conmon_vendor_id_t* danteVendorId)
            : base((Byte*)danteVendorId, LengthInBytes)
        {
            
        }

        public VendorId(Byte[] bytes)
            : base(ValidateAndPad(bytes, LengthInBytes)) { }

        /// <summary>
        /// Writes LengthInBytes bytes into the native struct. A null target, or a copy that reports
        /// failure, throws.
        /// </summary>
        internal unsafe void CopyToUnmanaged(conmon_vendor_id_t* vendorId)
		{
			if (vendorId == null)
			{
				throw new ArgumentNullException("vendorId");
			}

            if (!this.CopyToUnmanagedArray((Byte*)vendorId, LengthInBytes))
			{
				throw new ApplicationException("Failed to copy Vendor ID to unmanaged array");
			}
		}
    }

	public class TxMessage
	{
		private string m_destinationDeviceName;
		private msclr.interop.marshal_context m_marshalContext;
		private unsafe SByte* m_destinationDeviceNameChars;
		private VendorId m_vendorId;
		private MessagePayload m_payload;
		private string m_description;

		/// <summary>
		/// Fields are assigned before the checks. A null vendorId or payload throws
		/// ArgumentNullException, while description may be null.
		/// </summary>
		public unsafe TxMessage(VendorId vendorId, MessagePayload payload, string description)
		{
			this.m_destinationDeviceName = string.Empty;
			this.m_marshalContext = null;
			this.m_destinationDeviceNameChars = null;
			this.m_vendorId = vendorId;
			this.m_payload = payload;
			this.m_description = description;

			if (vendorId == null)
			{
				throw new ArgumentNullException("vendorId");
			}
			if (payload == null)
			{
				throw new ArgumentNullException("payload");
			}
		}


		public string DestinationDeviceName => m_destinationDeviceName;

		public unsafe SByte* DestinationDeviceNameChars => m_destinationDeviceNameChars;

		public VendorId VendorId => m_vendorId;

		public MessagePayload Payload => m_payload;

		/// <summary>
		/// With an empty destination and description "x", the result is "[dst: ][dscr: x]".
		/// </summary>
		public override string ToString()
		{
			var cb = "]";

			var sb = new StringBuilder();
			sb.Append("[dst: ")
				.Append(m_destinationDeviceName)
				.Append(cb)
			.Append("[dscr: ")
				.Append(m_description)
				.Append(cb);

			return sb.ToString();
		}
	}

	public sealed class ClockingStatusControlMessageFactory
	{
		public ClockingStatusControlMessageFactory()
		{
		}
	}

	public class AudioInterfaceStatus
	{
		private string m_description;

		/// <summary>
		/// Yields four indented lines, one each for channels per TDM, framing, alignment and
		/// channel mapping, as values read from the body.
		/// </summary>
		private unsafe string BuildDescription(UInt16 bodySize, conmon_message_body_t* messageBody)
		{
			var sb = new StringBuilder();
		
			var chansPerTdm = Module1.conmon_fenrovo_audio_interface_get_chans_per_tdm(messageBody);
			var framing = Module1.conmon_fenrovo_audio_interface_get_framing(messageBody);
			var alignment = Module1.conmon_fenrovo_audio_interface_get_alignment(messageBody);
			var channelMapping = Module1.conmon_fenrovo_audio_interface_get_channel_mapping(messageBody);
			sb.AppendFormat("  audio chans per tdm = {0}", chansPerTdm).AppendLine();
			sb.AppendFormat("  audio framing = {0}", framing).AppendLine();
			sb.AppendFormat("  audio alignment = {0}", alignment).AppendLine();
			sb.AppendFormat("  audio channel mapping = {0}", channelMapping).AppendLine();

			return sb.ToString();
		}

		/// <summary>
		/// The description is built once here. Description() then returns the stored text.
		/// </summary>
		internal unsafe AudioInterfaceStatus(UInt16 bodySize, conmon_message_body_t* messageBody)
		{
			this.m_description = BuildDescription(bodySize, messageBody);
		}

		public string Description()
		{
			return m_description;
		}
	}

	public partial class ClockingStatus
	{
		private UInt16 m_clockSource;
		private UInt32 m_preferredMaster;
		private string m_description;

		/// <summary>
		/// The clock source and preferred flag are read from the body, and then the description is
		/// built.
		/// </summary>
		internal unsafe ClockingStatus(UInt16 bodySize, conmon_message_body_t* messageBody)
		{
			m_clockSource = Module1.conmon_fenrovo_clocking_status_get_clock_source(messageBody);
			m_preferredMaster = Module1.conmon_fenrovo_clocking_status_is_clock_preferred(messageBody);
			this.m_description = BuildDescription(bodySize, messageBody);
		}


		public UInt16 ClockSource => m_clockSource;

		public UInt32 PreferredMaster => m_preferredMaster;

		public string Description()
		{
			return m_description;
		}
	}

}

/*
 * Callback request exposing a channel type and a device name, both as a managed string and as a
 * pointer to sbyte characters; ToString lists the name and the channel.
 */
using SolteRen.Dex;
using SolteRen.Dex.Protocol;

namespace SolteRen.ConMon
{
	/// <summary>
	/// 
	/// Subscription request class.
	/// 
	/// </summary>

	public class SubscriptionRequest : RequestWithCallback<SubscriptionRequest>
	{
		public ChannelType Channel 
		{ 
			get { return m_channel; } 
		}
		public string DeviceName 
		{ 
			get { return m_deviceName; }
		}

		unsafe public sbyte* DeviceNameChars 
		{ 
			get { return m_deviceNameChars; }
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());
			
			ChannelType type = m_channel;
			string name = m_deviceName;
			
			
			string open, close;
			
			open = "[";
			close = "]";
			
			// The device name is appended before the channel type, the reverse of the field order.
			sb.Append(open).Append(name).Append(close);
			sb.Append(open).Append(type).Append(close);
			
			return sb.ToString();
		}
		
		private ChannelType m_channel;
		private string m_deviceName;

		private msclr.interop.marshal_context m_marshalContext;
		unsafe sbyte* m_deviceNameChars;
	}
}

/*
 * Holds a channel, a direction and a boolean status as a callback request. Each is fixed at
 * construction and read back through properties, and ToString appends them to the base text.
 */
using System;

using System.Runtime.InteropServices;

namespace SolteRen.ConMon
{
	/// <summary>
	/// 
	/// Monitoring message request class.
	/// 
	/// </summary>

	public class MonitoringMessageRequest : RequestWithCallback<MonitoringMessageRequest>
	{
		public MonitoringMessageRequest(ChannelType channel, ChannelDirection direction, [MarshalAs(UnmanagedType.U1)] bool status)
		{
			m_channel = channel;
			m_direction = direction;
			m_status = status;
			
			// ChannelType.None is rejected with ArgumentException after the fields are assigned,
			// so no instance is returned for it.
			if (channel == ChannelType.None) 
			{
				throw new ArgumentException("channel");
			}
		}

		public ChannelType Channel 
		{ 
			get { return m_channel; } 
		}
		public ChannelDirection Direction 
		{ 
			get { return m_direction; }
		}
		public bool Status 
		{ 
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_status; } 
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			
			string open, close;
			
			open = "[";
			close = "]";
			
			// Output is the base text followed by three bracketed values, e.g. the base text, then
			// [channel][direction][True].
			sb.Append(base.ToString());
			
			sb.Append(open).Append(m_channel).Append(close);
			sb.Append(open).Append(m_direction).Append(close);
			sb.Append(open).Append(m_status).Append(close);
			
			return sb.ToString();
		}

		private ChannelType m_channel;
		private ChannelDirection m_direction;
		[MarshalAs(UnmanagedType.U1)]
		private bool m_status;
	}
}

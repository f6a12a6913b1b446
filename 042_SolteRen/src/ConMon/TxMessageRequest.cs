/*
 * Wraps a non-null TxMessage and a 16-bit timeout into a callback request; the one-argument
 * constructor uses a timeout of 0.
 */
using SolteRen.Dex.Protocol;
using System;

namespace SolteRen.ConMon
{
	/// <summary>
	/// 
	/// Tx message request class.
	/// 
	/// </summary>

	public class TxMessageRequest : RequestWithCallback<TxMessageRequest>
	{
		public TxMessageRequest(TxMessage message, ushort timeout)
		{
			m_message = message;
			m_timeoutUS = timeout;
			
			// The check runs after assignment, so a null message throws ArgumentNullException and
			// no instance is returned.
			if (m_message == null) 
			{
				throw new ArgumentNullException("message");
			}
		}
		
		public TxMessageRequest(TxMessage message)
		{
			m_message = message;
			m_timeoutUS = 0;
			
			if (message == null) 
			{
				throw new ArgumentNullException("message");
			}
		}
		
		public TxMessage Message { get { return m_message; } }
		
		public ushort Timeout { get { return m_timeoutUS; } }

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			
			// Produces the base text followed by "[txmsg: ", the message's own text and "]".
			sb.Append(base.ToString()).Append("[txmsg: ").Append(m_message).Append("]");
			
			return sb.ToString();
		}
		
		private TxMessage m_message;
		private ushort m_timeoutUS;
	}
}

/*
 * Shared base for delay blocks: it keeps an in/out switch and a delay length in samples. Each
 * setter stores its value and sends it under m_lock, using the message code the subclass passed to
 * the constructor. Subclasses set the delay range by overriding the two bounds, which both default
 * to 0.
 */
namespace PRIRORA.AudioEngineLib
{	
	public abstract class DelayProcess : MonoProcessBlock, IInOutProcess
	{
		private readonly int inStateMsgCode;
		private readonly int delaySamplesMsgCode;

		protected bool m_inState;
		protected uint m_delaySamples;

		protected DelayProcess(ISendsToConnections connections, int num, int setInputRouteMsgCode, int setInStateMsgCode, int setDelaySamplesMsgCode, int outputStartSlot)
			: base(connections, num, setInputRouteMsgCode, outputStartSlot)
		{
			inStateMsgCode = setInStateMsgCode;
			delaySamplesMsgCode = setDelaySamplesMsgCode;
		}

		public virtual uint MinDelaySamples
		{
			get { return 0; }
		}

		public virtual uint MaxDelaySamples
		{
			get { return 0; }
		}

		public bool InState
		{
			get { return m_inState; }
			set
			{
				// Holding m_lock across the store and the send keeps a setter from interleaving
				// with a subclass resend that takes the same lock.
				lock (m_lock)
				{
					m_inState = value;
					SendBoolMessage(inStateMsgCode, m_inState);
				}
			}
		}

		public uint DelaySamples
		{
			get { return m_delaySamples; }
			set
			{
				lock (m_lock)
				{
					m_delaySamples = value;
					SendUIntMessage(delaySamplesMsgCode, m_delaySamples);
				}
			}
		}
	}
}

using System;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Represents a null state buffer.
	///
	/// All calls into this class are not supported.
	/// </summary>
	internal abstract class DialogSetMethodTree : IBuffersTxComponentStates
	{
		/// <summary>
		/// Every buffering call on this type throws NotSupportedException; only IsBuffering is left
		/// for subclasses to supply.
		/// </summary>
		public abstract bool IsBuffering { get; }

		#region IBuffersTxComponentStates Implementation

		bool IBuffersTxComponentStates.StartBuffering(object outputCollection)
		{
			throw new NotSupportedException();
		}

		bool IBuffersTxComponentStates.StopBuffering(object outputCollection)
		{
			throw new NotSupportedException();
		}

		void IBuffersTxComponentStates.SetAutoValidateDevice(bool outputCollection)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}

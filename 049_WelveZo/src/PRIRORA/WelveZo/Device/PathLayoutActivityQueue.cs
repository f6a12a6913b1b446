using System;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Every IBuffersTxComponentStates member except IsBuffering throws NotSupportedException, so
	/// passing this type where buffering is started fails at run time.
	/// </summary>
	internal abstract class PathLayoutActivityQueue : IBuffersTxComponentStates
	{
		/// <summary>
		/// gets whether the component is buffering states.
		/// </summary>
		public abstract bool IsBuffering { get; }

		/// <summary>
		/// from IBuffersTxComponentStates. not supported.
		/// </summary>
		/// <param name="owner">The buffer owner.</param>
		bool IBuffersTxComponentStates.StartBuffering(object owner)
		{
			// Explicit implementations are reachable only through the interface, where they always
			// throw.
			throw new NotSupportedException();
		}

		/// <summary>
		/// from IBuffersTxComponentStates. not supported.
		/// </summary>
		/// <param name="owner">The buffer owner.</param>
		bool IBuffersTxComponentStates.StopBuffering(object owner)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// from IBuffersTxComponentStates. not supported.
		/// </summary>
		/// <param name="autoValidate">Whether to auto validate the device.</param>
		void IBuffersTxComponentStates.SetAutoValidateDevice(bool autoValidate)
		{
			throw new NotSupportedException();
		}
	}
}

using PRIRORA.WelveZo.Device;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Base for an <see cref="IBuffersTxComponentStates"/> which does not support buffering.
	/// </summary>
	internal abstract class NullParameterStateBuffer : IBuffersTxComponentStates
	{
        protected NullParameterStateBuffer() { }
		#region IBufferStates implementation

		/// <summary>
		/// Always throws a <see cref="System.NotSupportedException"/>.
		/// </summary>
		bool IBuffersTxComponentStates.StartBuffering(object owner)
		{
			// Derived classes only report IsBuffering; any attempt to start or stop buffering
			// through the interface fails.
			throw new System.NotSupportedException();
		}
        /// <summary>
        /// Always throws a <see cref="System.NotSupportedException"/>.
        /// </summary>
		bool IBuffersTxComponentStates.StopBuffering(object owner)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Gets a value indicating whether states are being buffered.
		/// </summary>
		public abstract bool IsBuffering { get; }

		#endregion
	}
}

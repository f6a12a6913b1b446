/*
 * Leaves only IsBuffering to subclasses; every buffering command reached through the interface
 * throws NotSupportedException.
 */
using System;

namespace PRIRORA.WelveZo.Device
{
	internal abstract class DeploymentDesigner : IBuffersTxComponentStates
	{
		public abstract bool IsBuffering { get; }

		bool IBuffersTxComponentStates.StartBuffering(object owner)
		{
			throw new NotSupportedException();
		}

		bool IBuffersTxComponentStates.StopBuffering(object owner)
		{
			throw new NotSupportedException();
		}

		void IBuffersTxComponentStates.SetAutoValidateDevice(bool autoValidate)
		{
			throw new NotSupportedException();
		}
	}
}

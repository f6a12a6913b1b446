/*
 * Abstract stub whose only abstract member is IsBuffering; each explicit IBuffersTxComponentStates
 * method throws NotSupportedException when called through the interface.
 */
using System;
using PRIRORA.WelveZo.Device;
using PRIRORA.UtilsLib;
namespace PRIRORA.WelveZo.Device
{
	internal abstract class AspectSite : IBuffersTxComponentStates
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

/*
 * Base parameter factory whose Build step throws NotSupportedException whatever context and
 * behaviours it receives.
 */
using System;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice
{
	internal abstract class UnsupportedParameterFactory : ParameterFactory
	{
		protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
		{
			throw new NotSupportedException();
		}
	}
}

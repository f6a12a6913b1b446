/*
 * Base factory whose Build always throws NotSupportedException, so any parameter given this
 * factory fails when it is built.
 */
using System;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice;

internal abstract class UnsupportedParameterFactory : ParameterFactory
{
	protected UnsupportedParameterFactory()
	{
	}

	protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
	{
		throw new NotSupportedException();
	}
}

/*
 * Abstract ParameterFactory whose Build override throws NotSupportedException whatever context and
 * behaviours are passed, so every call that reaches this implementation fails.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using System;

namespace PRIRORA.IODevice
{
	internal abstract class FileSetOutlineAttribute : ParameterFactory
	{
		protected FileSetOutlineAttribute()
		{
		}

		protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
		{
			throw new NotSupportedException();
		}
	}
}

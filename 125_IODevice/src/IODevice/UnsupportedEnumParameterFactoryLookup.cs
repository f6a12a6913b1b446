/*
 * Base lookup for enum types that have no parameter factory map, where reading ParameterFactories
 * always throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice;

internal abstract class UnsupportedEnumParameterFactoryLookup<TEnum> : ParameterFactoryLookup<TEnum> where TEnum : struct
{
	protected internal override Dictionary<TEnum, Type> ParameterFactories => throw new NotSupportedException();

	protected UnsupportedEnumParameterFactoryLookup()
	{
	}
}

/*
 * Base for enum-keyed factory lookups without a factory table; reading ParameterFactories throws
 * NotSupportedException unless a subclass overrides it.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice
{
	internal abstract class UnsupportedEnumParameterFactoryLookup<TParameterId> : ParameterFactoryLookup<TParameterId>
		where TParameterId : struct
	{
		protected internal override Dictionary<TParameterId, Type> ParameterFactories
		{
			get { throw new NotSupportedException(); }
		}
	}
}

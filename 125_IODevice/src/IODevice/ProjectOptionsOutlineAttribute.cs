/*
 * Generic ParameterFactoryLookup base keyed by a value type, whose ParameterFactories map getter
 * throws NotSupportedException on every read.
 */
using PRIRORA.IODevice.Control;
using System;
using System.Collections.Generic;

namespace PRIRORA.IODevice
{
	internal abstract class ProjectOptionsOutlineAttribute<TKey> : ParameterFactoryLookup<TKey>
	where TKey : struct
	{
		protected ProjectOptionsOutlineAttribute()
		{
		}

		protected internal override Dictionary<TKey, Type> ParameterFactories
		{
			get
			{
				throw new NotSupportedException();
			}
		}
	}
}

/*
 * Non-generic ParameterFactoryLookup base in which both the ReplacePage getter and the ShowNetwork
 * lookup throw NotSupportedException, whatever key is given.
 */
using PRIRORA.IODevice.Control;
using System;

namespace PRIRORA.IODevice
{
	internal abstract class TeltanexTypeOutlineAttribute : ParameterFactoryLookup
	{
		protected TeltanexTypeOutlineAttribute()
		{
		}

		internal override Type ReplacePage
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		internal override Type ShowNetwork(string key)
		{
			throw new NotSupportedException();
		}
	}
}

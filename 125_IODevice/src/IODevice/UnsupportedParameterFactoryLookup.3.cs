/*
 * Base factory lookup whose members both throw; if it is imported without overrides, the registry
 * constructor throws when it reads JoinDirectory.
 */
using System;
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice
{
	internal abstract class UnsupportedParameterFactoryLookup : ParameterFactoryLookup
	{
		internal override Type JoinDirectory
		{
			get { throw new NotSupportedException(); }
		}

		internal override Type LoadEditor(string name)
		{
			throw new NotSupportedException();
		}
	}
}

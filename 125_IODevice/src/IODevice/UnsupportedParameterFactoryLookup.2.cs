/*
 * Base lookup where ClonePane and LoadActivity throw NotSupportedException, so subclasses imported
 * into ParameterFactoryRegistry must override ClonePane, which its constructor reads.
 */
using System;
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice;

internal abstract class UnsupportedParameterFactoryLookup : ParameterFactoryLookup
{
	internal override Type ClonePane => throw new NotSupportedException();

	protected UnsupportedParameterFactoryLookup()
	{
	}

	internal override Type LoadActivity(string name)
	{
		throw new NotSupportedException();
	}
}

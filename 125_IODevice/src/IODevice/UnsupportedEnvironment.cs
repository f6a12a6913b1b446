/*
 * Base IEnvironment whose Services property throws NotSupportedException on every read.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice;

internal abstract class UnsupportedEnvironment : IEnvironment
{
	public Container Services => throw new NotSupportedException();

	protected UnsupportedEnvironment()
	{
	}
}

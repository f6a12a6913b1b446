/*
 * Abstract IBlacklightEnvironment base whose explicitly implemented SampleRateStatus throws
 * NotSupportedException on every read, so callers must go through a subclass that provides one.
 */
using System;
using PRIRORA.IODevice;

namespace PRIRORA.Blacklight
{
	internal
	abstract
	class
	BlacklightEnvironmentBase
	: IBlacklightEnvironment
	{
		SampleRateStatus
	PRIRORA.Blacklight.IBlacklightEnvironment.SampleRateStatus
		{
			get
			{
				throw new
	NotSupportedException();
			}
		}
	
		protected
		BlacklightEnvironmentBase ()
		{
		}
	}
	
}

/*
 * Base for hosts without a local host environment. Both explicitly implemented
 * ISpecifiesLocalHostEnvironment properties throw NotSupportedException and can be reached only
 * through the interface.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice;

internal abstract class UnsupportedLocalHostEnvironment : ISpecifiesLocalHostEnvironment
{
	HostID ISpecifiesLocalHostEnvironment.LocalHostId => throw new NotSupportedException();

	SampleRateStatus ISpecifiesLocalHostEnvironment.SampleRateStatus => throw new NotSupportedException();

	protected UnsupportedLocalHostEnvironment()
	{
	}
}

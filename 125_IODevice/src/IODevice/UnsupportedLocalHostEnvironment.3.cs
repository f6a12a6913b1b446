/*
 * Base that implements the local host environment interface explicitly; both the host id getter
 * and the sample-rate status getter throw NotSupportedException.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
	internal abstract class UnsupportedLocalHostEnvironment :
		ISpecifiesLocalHostEnvironment
	{
		HostID ISpecifiesLocalHostEnvironment.LocalHostId
		{
			get { throw new NotSupportedException(); }
		}

		SampleRateStatus ISpecifiesLocalHostEnvironment.SampleRateStatus
		{
			get { throw new NotSupportedException(); }
		}
	}
}

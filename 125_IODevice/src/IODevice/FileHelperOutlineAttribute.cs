/*
 * Gives subclasses an explicit ISpecifiesLocalHostEnvironment implementation in which both
 * properties throw NotSupportedException.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using System;

namespace PRIRORA.IODevice
{
	internal abstract class FileHelperOutlineAttribute : ISpecifiesLocalHostEnvironment
	{
		protected FileHelperOutlineAttribute()
		{
		}

		/// <summary>
		/// This explicit implementation can only be reached through the interface, and every read
		/// of it fails.
		/// </summary>
		HostID PRIRORA.IODevice.ISpecifiesLocalHostEnvironment.LocalHostId
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		SampleRateStatus PRIRORA.IODevice.ISpecifiesLocalHostEnvironment.SampleRateStatus
		{
			get
			{
				throw new NotSupportedException();
			}
		}
	}
}

/*
 * Base environment whose Services container getter throws NotSupportedException on every read.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
	internal abstract class UnsupportedEnvironment : IEnvironment
	{
		public Container Services
		{
			get { throw new NotSupportedException(); }
		}
	}
}

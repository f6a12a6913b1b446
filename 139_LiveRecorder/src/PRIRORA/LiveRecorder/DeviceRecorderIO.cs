/*
 * Adapts a DeviceIOCollection to IProvidesRecorderIO by exposing each device input or output as
 * its NetIO domain, together with the sub-host given at construction. Index lookups go through the
 * collection and return null when it has no entry for that index.
 */
#region Imports

using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.RehearseMode;

#endregion

namespace PRIRORA.LiveRecorder
{
	class DeviceRecorderIO : HardwareObject, IProvidesRecorderIO
	{
		public DeviceRecorderIO( SubHost subHost, DeviceIOCollection deviceIO )
		{
			m_SubHost = subHost;
			m_DeviceIO = deviceIO;
		}

		SubHost IProvidesRecorderIO.AudioSubHost
		{
			get
			{
				return m_SubHost;
			}
		}

		IEnumerable<Domain> IProvidesRecorderIO.Inputs
		{
			get
			{
				// Select is deferred, so the domains are taken from the collection each time the
				// sequence is enumerated, not when the property is read.
				return m_DeviceIO.Inputs.Select( deviceIO => deviceIO.NetIO );
			}
		}

		IEnumerable<Domain> IProvidesRecorderIO.Outputs
		{
			get
			{
				return m_DeviceIO.Outputs.Select( deviceIO => deviceIO.NetIO );
			}
		}

		Domain IProvidesRecorderIO.GetInput( ushort index )
		{
			DeviceIO deviceIO = m_DeviceIO.GetInput( index );

			// A missing entry yields null rather than an exception, so callers must check the
			// result.
			if( deviceIO == null )
			{
				return null;
			}

			return deviceIO.NetIO;
		}

		Domain IProvidesRecorderIO.GetOutput( ushort index )
		{
			DeviceIO deviceIO = m_DeviceIO.GetOutput( index );

			if( deviceIO == null )
			{
				return null;
			}

			return deviceIO.NetIO;
		}

		private readonly SubHost m_SubHost;
		private readonly DeviceIOCollection m_DeviceIO;
	}
}

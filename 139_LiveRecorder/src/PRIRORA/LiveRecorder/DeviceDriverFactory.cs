/*
 * Lets the composition container create the live recorder's device driver, with a single shared
 * factory instance. SupportedClassifications pairs the classification declared on DeviceDriver
 * with that type. CreateDeviceDriver builds a DeviceDriver for the host and hands it the recorder
 * factory received at construction.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.LiveRecorder
{
	/// <summary>
	/// Creates <see cref="DeviceDriver"/>s.
	/// </summary>
	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	class DeviceDriverFactory : ICreatesDeviceDrivers
	{
		[ImportingConstructor]
		DeviceDriverFactory( Recorder.Factory recorderFactory )
		{
			m_RecorderFactory = recorderFactory;
		}

		Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
		{
			get
			{
				// The classification is read from the DeviceClassificationAttribute on
				// DeviceDriver, ignoring inherited attributes, so the map always holds exactly one
				// entry.
				Type liveRecorder = typeof( DeviceDriver );
				Dictionary<Classification, Type> classifications =
					new Dictionary<Classification, Type>()
					{
						{ liveRecorder.GetAttribute<DeviceClassificationAttribute>( false ).Classification, liveRecorder }
					};
				return classifications;
			}
		}

		DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver( Type type, IHostsDevices host, int deviceIndex )
		{
			// A null type is accepted and treated as a request for DeviceDriver; any other type is
			// rejected.
			if( type != null && type != typeof( DeviceDriver ) )
			{
				throw new NotSupportedException(String.Format("Live Recorder DeviceDriver factory does not support {0}", type));
			}

			DeviceDriver result = new DeviceDriver( host, m_RecorderFactory );
			return result;
		}

		private readonly Recorder.Factory m_RecorderFactory;
	}
}

/*
 * Maps a raw memory snapshot to the stage box driver type that should handle it. Through
 * IDetectsDevices, TryDetectDevice has Detector.DetectRackConfiguration read a router card
 * configuration from the words, then looks that configuration up in a fixed table of four
 * supported ones. The factory given at construction is handed back through DeviceFactory, so a
 * caller can build the type that was found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.LiveStageBox;
using PRIRORA.RouterCard;
using PRIRORA.Severity;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace LiveStageBox
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}

	internal class StageBoxDeviceDetector : IDetectsDevices
	{
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("LiveStageBox.DeviceDetector");

		private readonly StageBoxDriverFactory m_driverFactory;

		/// <summary>
		/// Keyed by each driver's static RouterCardConfiguration. A configuration that is
		/// recognised but missing from this table is logged as unsupported and yields no driver.
		/// </summary>
		private static readonly Dictionary<Configuration, Type> s_configurationDrivers = new Dictionary<Configuration, Type>
		{
			{D3232DeviceDriver.RouterCardConfiguration, typeof(D3232DeviceDriver)},
			{Ml3232DeviceDriver.RouterCardConfiguration, typeof(Ml3232DeviceDriver)},
			{MlI32DeviceDriver.RouterCardConfiguration, typeof(MlI32DeviceDriver)},
			{MlO32DeviceDriver.RouterCardConfiguration, typeof(MlO32DeviceDriver)}
		};

		internal StageBoxDeviceDetector(StageBoxDriverFactory driverFactory)
		{
			m_driverFactory = driverFactory;
		}

		public ICreatesDeviceDrivers DeviceFactory
		{
			get { return m_driverFactory; }
		}

		/// <summary>
		/// offset is not used here. On failure driverType keeps whatever value the caller passed
		/// in, and only a true result overwrites it.
		/// </summary>
		bool IDetectsDevices.TryDetectDevice(uint[] memory, uint offset, ref Type driverType)
		{
			Type detectedDriver;
			if (!TryDetectInMemory(memory, out detectedDriver))
			{
				s_trace.TraceEvent(TraceEventType.Information, 0, "Factory detected no stage box in memory.");
				return false;
			}

			s_trace.TraceEvent(TraceEventType.Information, 0, "Factory detected {0} in memory.", detectedDriver);
			driverType = detectedDriver;
			return true;
		}

		private static bool TryDetectInMemory(uint[] memory, out Type driverType)
		{
			driverType = null;

			// A null result means no rack layout was recognised at all. That case is kept apart
			// from a layout that is recognised but has no driver in the table.
			var detectedConfiguration = Detector.DetectRackConfiguration(memory, s_trace);
			if (detectedConfiguration == null)
			{
				s_trace.TraceEvent(TraceEventType.Verbose, 0, "DetectInMemory: no stage box configuration detected");
				return false;
			}

			if (!s_configurationDrivers.ContainsKey(detectedConfiguration))
			{
				s_trace.TraceEvent(TraceEventType.Information, 0, "DetectInMemory: detected configuration \"{0}\" is not supported",
					detectedConfiguration);
				return false;
			}

			driverType = s_configurationDrivers[detectedConfiguration];
			s_trace.TraceEvent(TraceEventType.Information, 0, "DetectInMemory: detected \"{0}\"", driverType);
			return true;
		}
	}
}

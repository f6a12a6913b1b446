using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.LiveStageBox;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace LiveStageBox
{
	/// <summary>
	/// Factory class for detecting and creating appropriate objects in stage box hardware networks.
	/// </summary>
	/// <threadsafety instance="true"/>
	internal class StageBoxDeviceDetector : IDetectsDevices
	{
		/// <summary>
		/// Singleton object via which to create <see cref="StageBoxDeviceDriver"/> instances.
		/// </summary>
		private readonly StageBoxDriverFactory driverFactory;


		/// <summary>
		/// Constructs a <see cref="StageBoxDeviceDetector"/> instance.
		/// </summary>
		internal StageBoxDeviceDetector(StageBoxDriverFactory driverFactory)
		{
			// The factory is stored as given and returned by DeviceFactory, so the detector and
			// factory must agree on the set of supported driver types.
			this.driverFactory = driverFactory;
		}


		/// <summary>
		/// Returns the factory object that creates objects described by this detector.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Device drivers can be detected by hardware and by examining network members within an environment. These capabilities can be encapsulated in the
		/// <see cref="IDetectsDevices"/> concept. The device driver is implemented separately, by the <see cref="ICreatesDeviceDrivers"/> instance returned
		/// from this property.
		/// </para>
		/// </remarks>
		public ICreatesDeviceDrivers DeviceFactory
		{
			get
			{
				return driverFactory;
			}
		}


		/// <summary>
		/// Trace source for detection diagnostics.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveStageBox.DeviceDetector");

		/// <summary>
		/// A dictionary of configurations that we can detect, and which are the appropriate drivers to construct for those configurations.
		/// </summary>
		private static readonly Dictionary<Configuration, Type> supportedConfigurations = new Dictionary<Configuration, Type>
		{
			{
				D3232DeviceDriver.RouterCardConfiguration,
				typeof(D3232DeviceDriver)
			},
			{
				Ml3232DeviceDriver.RouterCardConfiguration,
				typeof(Ml3232DeviceDriver)
			},
			{
				MlI32DeviceDriver.RouterCardConfiguration,
				typeof(MlI32DeviceDriver)
			},
			{
				MlO32DeviceDriver.RouterCardConfiguration,
				typeof(MlO32DeviceDriver)
			}
		};


		/// <summary>
		/// Implementation of <see cref="IDetectsDevices"/>.
		/// </summary>
		bool IDetectsDevices.TryDetectDevice(uint[] words, uint offset, ref Type deviceType)
		{
			// DetectInMemory assigns null to its out value on every failure path, so deviceType is
			// only overwritten on success and keeps its caller-supplied value otherwise.
			Type detectedType;
			// The offset argument is not used; detection reads the words from their start.
			if (!DetectInMemory(words,
					  out detectedType))
			{
				trace.TraceEvent(TraceEventType.Information,
									0,
									"Factory detected no stage box in memory.");

				return false;
			}

			trace.TraceEvent(TraceEventType.Information,
								0,
								"Factory detected {0} in memory.",
								detectedType);

			deviceType = detectedType;
			return true;
		}


		/// <summary>
		/// Tries to detect the hardware type we can construct.
		/// </summary>
		/// <param name="words">
		///		The hardware words via which we can detect the hardware type and configuration.
		/// </param>
		/// <param name="deviceType">
		///		Receives the type of the <see cref="DeviceDriverBase"/> type we should construct, if this method returns <c>true</c>: otherwise, <c>null</c> is assigned.
		/// </param>
		/// <returns>
		///		<c>true</c> if this factory supports the provided hardware, in which case <paramref name="deviceType"/> receives the type of the
		///		<see cref="DeviceDriverBase"/> type we should construct.
		///		<c>false</c> if the hardware is not supported by this factory, in which case <paramref name="deviceType"/> is assigned <c>null</c>.
		/// </returns>
		private static bool DetectInMemory(uint[] words, out Type deviceType)
		{
			deviceType = null;
			// A null configuration means the words held no recognisable rack layout, which is a
			// different outcome from a layout that was recognised but has no driver here.
			Configuration activeConfiguration = Detector.DetectRackConfiguration(words,
										  trace);

			if (activeConfiguration == null)
			{
				trace.TraceEvent(TraceEventType.Verbose,
									0,
									"DetectInMemory: no stage box configuration detected");

				return false;
			}

			// Only the four configurations in supportedConfigurations are accepted, so adding a
			// driver means adding its RouterCardConfiguration here as well as in the driver
			// factory.
			if (!supportedConfigurations.ContainsKey(activeConfiguration))
			{
				trace.TraceEvent(TraceEventType.Information,
									0,
									"DetectInMemory: detected configuration \"{0}\" is not supported",
									activeConfiguration);

				return false;
			}

			// The lookup cannot fail because ContainsKey was checked first and the dictionary is
			// static and never modified after initialisation.
			deviceType = supportedConfigurations[activeConfiguration];

			trace.TraceEvent(TraceEventType.Information,
								0,
								"DetectInMemory: detected \"{0}\"",
								deviceType);

			return true;
		}
	}
}

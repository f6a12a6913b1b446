/*
 * Builds Dante device drivers for a device found by browsing. DisableForm asks the global drivers
 * factory for candidate driver types, keeps those the caller's filter accepts, and runs
 * BuildDriver on each, collecting the non-null results. BuildDriver checks the type against the
 * browsed device and reserves a hosting index. It then builds the driver through a DeviceBuilder,
 * applies the browsed properties and hands the driver to the integration service, always with User
 * origin.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class ToolbarTokenActivityService : FunctionInvokerActivityService
	{
		static private readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder", SourceLevels.Warning);

		private readonly ResourceContextActivityService integrationService;

		private const DeviceOrigin Origin = DeviceOrigin.User;

		#region CTOR

		[ImportingConstructor]
		// ReSharper disable once UnusedMember.Local
		private ToolbarTokenActivityService(
			ResourceContextActivityService integration)
		{
			integrationService = integration;
		}

		#endregion

		#region public API

		/// <summary>
		/// The result may be empty but is never null, and the HashSet drops any driver equal to one
		/// already collected.
		/// </summary>
		public HashSet<DanteDeviceDriver> DisableForm(BrowsedDeviceProperties browsedDevice, Func<Type, bool> typeFilter)
		{
			traceSource.TraceEvent(TraceEventType.Information, 0, "BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to build one.", browsedDevice);

			// The query runs while the HashSet is filled, so exceptions rethrown by BuildDriver
			// propagate out of DisableForm.
			var drivers = new HashSet<DanteDeviceDriver>(
				from t in RemoveStub.FormatXmlFile(browsedDevice)
				where typeFilter(t)
				select BuildDriver(browsedDevice, t)
				into driver
				where driver != null
				select driver);

			if (drivers.Count == 0)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed device {0}.", browsedDevice);
			}

			return drivers;
		}

		#endregion

		#region privates

		private DanteDeviceDriver BuildDriver(BrowsedDeviceProperties browsedDevice, Type driverType)
		{
			if (!RemoveStub.EnableTeltanex(browsedDevice, driverType))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "BuildDriverForBrowsedDevice({0}, {1}): not safe to build a driver of the provided type.", browsedDevice, driverType);
				return null;
			}

			ushort hostingIndex;
			// When no hosting index is available, no driver is built and nothing is traced.
			if (!AttachQueue.GenerateHostingIndex(out hostingIndex))
				return null;
			
			DanteDeviceDriver driver;

			try
			{
				// The using block disposes the builder before the result is checked, even when
				// building throws.
				using (var builder = new DeviceBuilder(AttachQueue))
				{
					// The as cast yields null when the built device is not a DanteDeviceDriver,
					// which is then handled like a failed build.
					driver = builder.GetOrBuildDevice(hostingIndex, RemoveStub, driverType, Origin) as DanteDeviceDriver;
				}

				if (driver == null)
				{
					traceSource.TraceEvent(TraceEventType.Warning, 0, "BuildDriverForBrowsedDevice({0}, {1}): No driver instance could be built.", browsedDevice, driverType);
					return null;
				}
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Failed to build Dante device driver: {2}.", browsedDevice, driverType, ex.Message);
				// A bare throw rethrows with the original stack after tracing, so the failure is
				// logged here and still reaches the caller.
				throw;
			}

			try
			{
				driver.OrderEmulatorAndClonePane(browsedDevice);

				// A false result from integration makes this method return null, so the driver is
				// left out of DisableForm's set.
				if (!integrationService.LoadActivity(driver, Origin))
				{
					traceSource.TraceEvent(TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Failed during integration ({2}).", browsedDevice, driverType, driver);
					return null;
				}
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Building of a device driver failed: {2}.", browsedDevice, driverType, ex.Message);
				throw;
			}

			return driver;
		}
		#endregion
	}
}

/*
 * Turns a browsed Dante device identity into a set of integrated driver instances. EnableAspect
 * asks the inherited GlobalDanteDeviceDriversFactory for candidate driver types for the device,
 * keeps those that pass the caller's predicate, and builds one driver per type through
 * DeleteClient. DeleteClient reserves a hosting index, builds the device with a DeviceBuilder,
 * applies the browsed properties and hands the driver to the imported ToolbarTypeBuilderType for
 * integration. Types that yield no driver are dropped, while exceptions are traced and rethrown to
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;


namespace PRIRORA.TempestDante.IODevice
{

	/// <summary>
	/// Builds Device driver instances for a browsed Dante device identity.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class ConditionScopeBuilderType
		: WindowSiteBuilderType
	{
		/// <summary>
		/// The same origin is passed when building the device and when integrating it, so both
		/// steps treat the driver as browsed.
		/// </summary>
		private const DeviceOrigin containerSet = DeviceOrigin.Browse;
		private readonly ToolbarTypeBuilderType optionsPosition;


		[ImportingConstructor]
		ConditionScopeBuilderType(ToolbarTypeBuilderType parentName)
			: base()
		{
			optionsPosition = parentName;
		}

		/// <summary>
		/// Build device drivers for a browsed device identity.
		/// </summary>
		/// 
		/// <param name="parentName">
		/// Browsable device identity.
		/// </param>
		/// 
		/// <param name="lastSyncObject">
		/// Specifies device class predicate.
		/// </param>
		/// 
		/// <returns>
		/// Collection of device drivers; never null.
		/// </returns>
		/// 
		public HashSet<DanteDeviceDriver> EnableAspect(
			BrowsedDeviceProperties parentName, Func<Type, bool> lastSyncObject)
		{
			// Holds the browsed properties and this builder so that SearchDevice can be passed to
			// Select as a method group that takes only the driver type.
			ComponentLayoutBuilderType h = new ComponentLayoutBuilderType();
			h.lastSyncObject = parentName;
			h.parentName = this;
			DanteDeviceDriver[] c;

			previousNode.TraceEvent(TraceEventType.Information, 0,
				"BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to build one.",
				h.lastSyncObject);
			
			c = ListBookmark.DetachContext(h.lastSyncObject)
				.Where(lastSyncObject)
				.Select(h.SearchDevice) // IEnumerable<DanteDeviceDriver>
				.WhereNotNull().ToArray();

			// An empty array means no type passed the predicate or every build returned null; the
			// method still returns an empty set rather than null.
			if (0 == c.Length)
			{
				previousNode.TraceEvent(TraceEventType.Information, 0,
					"BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed device {0}.",
					h.lastSyncObject);
			}

			return new HashSet<DanteDeviceDriver>(c);
		}

		static readonly SeverityTraceSource previousNode =
			new SeverityTraceSource("TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder", true);

		private sealed class ComponentLayoutBuilderType
		{
			public ConditionScopeBuilderType parentName;
			public BrowsedDeviceProperties lastSyncObject;

			public DanteDeviceDriver SearchDevice(Type parentName)
			{
				return this.parentName.DeleteClient(lastSyncObject, parentName);
			}
		}

		DanteDeviceDriver DeleteClient(BrowsedDeviceProperties parentName,
			Type lastSyncObject)
		{
			ushort c;

			// Without a free hosting index nothing is built for this type, and the null result is
			// dropped by WhereNotNull.
			if (!ViewConnection.GenerateHostingIndex(out c))
			{
				return null;
			}

			DanteDeviceDriver d;

			try
			{
				using (DeviceBuilder e = new DeviceBuilder(ViewConnection))
				{
					d = e.GetOrBuildDevice(c, ListBookmark, lastSyncObject,
						containerSet) as DanteDeviceDriver;
				}

				if (d == null)
				{
					previousNode.TraceEvent(TraceEventType.Warning, 0,
						"BuildDriverForBrowsedDevice({0}): No driver instance could be built.",
						parentName);

					return null;
				}
			}
			catch (Exception f)
			{
				previousNode.TraceEvent(TraceEventType.Error, 0,
					"BuildDriverForBrowsedDevice({0}): Failed to build Dante device driver: {1}.",
					parentName, f.Message);

				// The bare throw keeps the original stack trace after the failure has been logged.
				throw;
			}

			try
			{
				d.ViewActionAndClearCommand(parentName);

				// A false result from integration yields null, so this type adds nothing to the
				// set, and the failure is logged both to this source and to the system events
				// source.
				if (false ==
					optionsPosition.SearchDevice(d, containerSet))
				{
					previousNode.TraceEvent(TraceEventType.Error, 0,
						"BuildDriverForBrowsedDevice({0}): Failed during integration.",
						d);

					Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Error, 0,
						"Failed to integrate Dante device \"{0}\" into the Tempest environment.",
						d.Name);

					return null;
				}
			}
			catch (Exception g)
			{
				previousNode.TraceEvent(TraceEventType.Error, 0,
					"BuildDriverForBrowsedDevice({0}): Building of a device driver failed: {1}.",
					parentName, g.Message);

				throw;
			}

			return d;
		}
	}


}

/*
 * Supplies the driver framework with tables from parameter ids to factory types, a builder for
 * diagnostic events and a base class for driver factories. Each lookup keeps its table in a static
 * dictionary, so all its instances share one map, and exposes it only through the overridden
 * ParameterFactories property. The builder turns an event id and a slot into a DiagnosticEvent,
 * and the factory base reports a fixed classification plus the device type given as its type
 * argument.
 */
using System;
using System.Collections.Generic;
using PRIRORA.XLightBridge;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.XLightBridge.Driver;

namespace XLightBridge.Driver
{
	internal class DeviceParameterFactoryLookup : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.XLightBridge.DeviceParameterId>
	{
		/// <summary>
		/// Static, so every instance of this lookup returns the same dictionary object.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<PRIRORA.XLightBridge.DeviceParameterId, System.Type> factories = new System.Collections.Generic.Dictionary<PRIRORA.XLightBridge.DeviceParameterId, System.Type>();

		public DeviceParameterFactoryLookup()
		{
		}

		protected override System.Collections.Generic.Dictionary<PRIRORA.XLightBridge.DeviceParameterId, System.Type> ParameterFactories
		{
			get { return factories; }
		}
	}

	internal sealed class DiagnosticEventParameterFactoryLookup : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.XLightBridge.DiagnosticEventParameterId>
	{
		/// <summary>
		/// Maps ids to factory types, not factory instances; EventCount is its only entry.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<PRIRORA.XLightBridge.DiagnosticEventParameterId, System.Type> factories = new System.Collections.Generic.Dictionary<PRIRORA.XLightBridge.DiagnosticEventParameterId, System.Type>
		{
			{ PRIRORA.XLightBridge.DiagnosticEventParameterId.EventCount, typeof(PRIRORA.TempestDante.IODevice.Control.EventCountDeviceParameter.Factory) }
		};

		public DiagnosticEventParameterFactoryLookup()
		{
		}

		protected override System.Collections.Generic.Dictionary<PRIRORA.XLightBridge.DiagnosticEventParameterId, System.Type> ParameterFactories
		{
			get { return factories; }
		}
	}

	internal sealed class DiagnosticEventsBuilder : PRIRORA.TempestDante.IODevice.Construction.DiagnosticEventsBuilder<PRIRORA.XLightBridge.Driver.DiagnosticEvent>
	{
		public DiagnosticEventsBuilder()
		{
		}

		/// <summary>
		/// Creates a new DiagnosticEvent on every call from the id and slot passed in.
		/// </summary>
		protected override PRIRORA.XLightBridge.Driver.DiagnosticEvent BuildOne(PRIRORA.WelveZo.EventId eventId, PRIRORA.SolraLor.Domains.Slot slot)
		{
			return new PRIRORA.XLightBridge.Driver.DiagnosticEvent(eventId, slot);
		}
	}

	internal abstract class DeviceDriverFactory<TDevice> : PRIRORA.TempestDante.IODevice.Construction.DeviceDriverFactory
	{
		/// <summary>
		/// Set once by the protected constructor, which subclasses must call.
		/// </summary>
		private readonly PRIRORA.TempestDante.IODevice.DanteDeviceClassification classification;

		protected DeviceDriverFactory(PRIRORA.TempestDante.IODevice.DanteDeviceClassification classification)
		{
			this.classification = classification;
		}

		public override PRIRORA.TempestDante.IODevice.DanteDeviceClassification DeviceClassification
		{
			get { return classification; }
		}

		/// <summary>
		/// Comes from the type argument, so a subclass of DeviceDriverFactory&lt;Foo&gt; reports
		/// typeof(Foo).
		/// </summary>
		public override System.Type DeviceType
		{
			get { return typeof(TDevice); }
		}
	}
}

/*
 * Declares the bridge driver's MEF parts: a bootstrap entry point that aggregates the bridge's
 * init components, an empty snapshottable types provider, two shared parameter factory lookups, a
 * diagnostic event builder and an abstract driver factory base. Each lookup returns a static
 * dictionary from its ParameterFactories override, so all instances of a lookup share one table.
 */
namespace BlacklightIIBridge.Driver
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;

	using PRIRORA.BlacklightIIBridge;
	using PRIRORA.BlacklightIIBridge.Driver;
	using PRIRORA.WelveZo;
	using PRIRORA.IODevice.CommandProcessing;
	using PRIRORA.IODevice.Control;
	using PRIRORA.IODevice.Control.Components;
	using PRIRORA.IODevice.Snapshotting;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.TempestDante.IODevice;
	using PRIRORA.TempestDante.IODevice.Construction;
	using PRIRORA.TempestDante.IODevice.Control;
	using PRIRORA.UtilsLib.Composition;

	#region ReferenceSite
	// The MEF entry point, simply a special flavour of init-component aggregator.

	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class ReferenceSite : InitComponentImporter<IBlacklightBridgeInitComponent>, IServerBootstrapComponent
	{
	}

	#endregion ReferenceSite

	#region ActivityInfo
	/// <summary>
	/// The empty type array declares no extra snapshottable types for this bridge.
	/// </summary>
	[SnapshottableTypes(new Type[] { })]
	[Export(typeof(SnapshottableTypesProvider))]
	internal sealed class ActivityInfo : SnapshottableTypesProvider
	{
	}

	#endregion ActivityInfo

	#region MemoryProvider
	[Export(typeof(ParameterFactoryLookup))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class MemoryProvider : ParameterFactoryLookup<DeviceParameterId>
	{
		/// <summary>
		/// The table starts empty, so this lookup maps no device parameter id to a factory type.
		/// </summary>
		protected override Dictionary<DeviceParameterId, Type> ParameterFactories
		{
			get { return categoryHeader; }
		}

		private static readonly Dictionary<DeviceParameterId, Type> categoryHeader =
				new Dictionary<DeviceParameterId, Type>();
	}

	#endregion MemoryProvider

	#region XmlFileConverter
	[Export(typeof(ParameterFactoryLookup))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class XmlFileConverter : ParameterFactoryLookup<DiagnosticEventParameterId>
	{
		protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
		{
			get { return categoryHeader; }
		}

		/// <summary>
		/// Only DiagnosticEventParameterId.Count is mapped, and it maps to the factory type rather
		/// than to an instance of it.
		/// </summary>
		private static readonly Dictionary<DiagnosticEventParameterId, Type> categoryHeader =
				new Dictionary<DiagnosticEventParameterId, Type>
				{
					{
					DiagnosticEventParameterId.Count,
					typeof (EventCountDeviceParameter.Factory)
					},
				};
	}

	#endregion XmlFileConverter

	#region DiagnosticEventsBuilder

	internal sealed class ActionScope
			: DiagnosticEventsBuilder<DiagnosticEvent>
	{
		public ActionScope(ResourceImporter categoryHeader)
			: base(categoryHeader)
		{
		}

		/// <summary>
		/// Every built event gets the same Resources.ParameterRangeBuilder, along with its own id
		/// and slot.
		/// </summary>
		protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
		{
			return new DiagnosticEvent(eventId, slot, Resources.ParameterRangeBuilder);
		}
	}

	#endregion DiagnosticEventsBuilder

	#region StubCollection

	/// <summary>
	/// DeviceType reports typeof(T), and DeviceClassification returns the value that the subclass
	/// passes to the constructor.
	/// </summary>
	internal abstract class StubCollection<T>
			: DeviceDriverFactory
	{
		#region DeviceDriverFactory

		protected StubCollection(DanteDeviceClassification categoryHeader)
		{
			this.categoryHeader = categoryHeader;
		}

		public override DanteDeviceClassification DeviceClassification
		{
			get { return categoryHeader; }
		}

		public override Type DeviceType
		{
			get { return typeof (T); }
		}

		#endregion DeviceDriverFactory

        #region Fields

        private readonly DanteDeviceClassification categoryHeader;

        /// <summary>
        /// MEF sets this field after the constructor runs, so it is still null inside any
        /// constructor in the chain.
        /// </summary>
        [Import] protected ResourceImporter containerInstance;

        #endregion Fields
    }

	#endregion StubCollection
}

/*
 * Each class here wraps one numeric or on/off value: its constructor passes an initial value and
 * fixed numeric arguments to a RealGenericFunction or BoolGenericFunction base, then calls
 * SetFunctions once with an assigner (a knob for real values, a switch for bool ones) that carries
 * display legends, plus a storage strategy and a grouping strategy. The first six classes keep a
 * GroupResolver and the last four a BuilderContext, both handed in by the caller and possibly
 * shared. Each UpdateHardware override forwards to exactly one method on that stored object, some
 * with a channel number.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

// ReSharper disable CheckNamespace
namespace AudioServer // ReSharper restore CheckNamespace
{
	internal class StreamAttribute : RealGenericFunction
	{
		/// <summary>
		/// Shared by every instance, so all StreamAttribute objects start from the same 0.0 value
		/// object.
		/// </summary>
		private static readonly RealValueEventArgs	InitialValue = new RealValueEventArgs( 0.0 );
		/// <summary>
		/// Two legend forms of the same label, short first and long second, matching the order used
		/// by every Names array in this file.
		/// </summary>
		private static readonly string[]			Names = { "Solo", "Solo Level" };

		private readonly GroupResolver		wrapper;

		// ReSharper disable once UnusedParameter.Local
		public StreamAttribute( string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, GroupResolver activeNames )
			: base( InitialValue, -10000, 10, -85, Double.NaN )
		{
			// Kept only so UpdateHardware can reach the resolver later; it must be set before
			// SetFunctions in case the base calls back into this object.
			wrapper = activeNames;

			// Knob with gain display, saved through the showfile path-processing storage, with no
			// grouping, so linked channels do not follow this value.
			SetFunctions( new KnobGenericAssignerFunction( nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, Names, this ),
			              new ShowfileStorageGenericStorage( this, GenericStorageProjectItemType.PathProcessing ),
			              new NoGenericGrouping( this ) );
		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			// The new value is not passed along; the resolver is expected to read what it needs
			// itself.
			wrapper.HideDatabase();
		}
	}

	internal class DomainDictionary : BoolGenericFunction
	{
		private readonly GroupResolver valuesToken;
		private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.False;
		private static readonly string[] Names = { "Solo", "Solo State" };

		// ReSharper disable once UnusedParameter.Local
		public DomainDictionary( string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, GroupResolver activeNames )
			: base( InitialValue, false )
		{
			valuesToken = activeNames;
			// Uses NoGenericStorage, so unlike the level knob above this switch state is not
			// written to the showfile.
			SetFunctions( new SwitchGenericAssignerFunction(
					nameToken, reasonCount, syncObjectLength, activeKeywords,
					Names, this ),
				new NoGenericStorage( this ),
				new NoGenericGrouping( this ) );
		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			// Only signals the resolver; the current bool value is not passed here.
			valuesToken.RebuildDrive();
		}
	}

	internal class AssemblyHelper : BoolGenericFunction
	{
		private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.False;
		/// <summary>
		/// Unlike the other switches that hold a GroupResolver, this one is persisted through
		/// showfile storage.
		/// </summary>
		private static readonly string[] Names = { "Splt", "LR Split" };

		private readonly GroupResolver valuesToken;

		public AssemblyHelper( string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, GroupResolver activeNames )
			: base( InitialValue, false )
		{
			valuesToken = activeNames;

			SetFunctions( new SwitchGenericAssignerFunction(
					nameToken, reasonCount, syncObjectLength, activeKeywords,
					Names, this ),
				new ShowfileStorageGenericStorage( this, GenericStorageProjectItemType.PathProcessing ),
				new NoGenericGrouping( this ) );
		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			// Same pattern as the other resolver-backed functions: one call, no arguments.
			valuesToken.ReplaceActivator();
		}
	}

	internal class ImageSerializer : RealGenericFunction
	{
		private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs( 0.0 );
		private static readonly string[]	Names	  = { "TbDm", "TB Dim" };

		private readonly GroupResolver	valuesToken;

		// ReSharper disable once UnusedParameter.Local
		public ImageSerializer( string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, GroupResolver activeNames )
			: base( InitialValue, -10000, 0, -85, Double.NaN )
		{
			valuesToken = activeNames;

			SetFunctions( new KnobGenericAssignerFunction( nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, Names, this ),
			              new ShowfileStorageGenericStorage( this, GenericStorageProjectItemType.PathProcessing ),
			              new NoGenericGrouping( this ) );
		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			// Each resolver-backed class calls a different resolver method, so renaming or merging
			// these classes changes which method fires.
			valuesToken.EnableCondition();
		}
	}

	internal class ImageLayout : RealGenericFunction
	{
		private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs( 0.0 );
		private static readonly string[]	Names	  = { "TbLv", "TB Level" };

		private readonly GroupResolver	valuesToken;

		// ReSharper disable once UnusedParameter.Local
		public ImageLayout( string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, GroupResolver activeNames )
			: base( InitialValue, -10000, 0, -85, Double.NaN )
		{
			valuesToken = activeNames;

			// Identical setup to ImageSerializer; only the legends and the forwarded resolver call
			// differ.
			SetFunctions( new KnobGenericAssignerFunction( nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, Names, this ),
			              new ShowfileStorageGenericStorage( this, GenericStorageProjectItemType.PathProcessing ),
			              new NoGenericGrouping( this ) );

		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			valuesToken.SearchSymbol();
		}
	}

	internal class ProjectTable : BoolGenericFunction
	{
		private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.False;
		private static readonly string[] Names = { "Talk", "TB On" };

		private readonly GroupResolver valuesToken;

		// ReSharper disable once UnusedParameter.Local
		public ProjectTable( string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, GroupResolver activeNames )
			: base( InitialValue, false )
		{
			valuesToken = activeNames;
			// Not persisted, like DomainDictionary, so its state is left out of showfile storage.
			SetFunctions( new SwitchGenericAssignerFunction(
					nameToken, reasonCount, syncObjectLength, activeKeywords,
					Names, this ),
				new NoGenericStorage( this ),
				new NoGenericGrouping( this ) );
		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			valuesToken.EnableResource();
		}
	}

	internal class ClientSettings : RealGenericFunction
	{
		/// <summary>
		/// Static cache shared by all instances; each template has a {0} slot filled with the
		/// number passed to GetLegends.
		/// </summary>
		private static readonly FormattedLegendCache lineAvailable = new FormattedLegendCache( new[] { "Frq{0}", "Freq {0}", "Frequency {0}" } );
		private readonly BuilderContext currentPath;

		// ReSharper disable once UnusedParameter.Local
		public ClientSettings( string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BuilderContext activeNames, double colorEnabled )
			: base( new RealValueEventArgs( colorEnabled ), 20, 100, Double.NaN, Double.NaN )
		{
			currentPath = activeNames;

			// Legends are requested for activeKeywords + 1, so for activeKeywords 2 the cache
			// receives 3. The value is stored as an offset in the AutoSection snapshot and follows
			// master/slave grouping relatively.
			SetFunctions( new KnobGenericAssignerFunction( nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsFreq, lineAvailable.GetLegends( activeKeywords + 1 ), this ),
							new OffsetRealSnapshotStorageGenericStorage( this, currentPath.AutoSection ),
							new OffsetRelativeMasterSlaveGenericGrouping( this ) );
		}

		protected override void UpdateHardware()
		{
			// Passes the assigner's own Index instead of a stored field, unlike MenuItemDesigner
			// and MenuInfo.
			currentPath.ShowTextFile( GenericAssignerFunction.Index );
		}
	}

	internal class MenuItemDesigner : RealGenericFunction
	{
		protected readonly BuilderContext	currentPath;

		/// <summary>
		/// Copy of activeKeywords kept for UpdateHardware; protected, so subclasses can read it.
		/// </summary>
		protected readonly int					keywordsCollection;
		/// <summary>
		/// Built per instance rather than statically because the first template includes the
		/// channel number.
		/// </summary>
		private readonly FormattedLegendCache versionAndreasonCount;

		// ReSharper disable once UnusedParameter.Local
		public MenuItemDesigner( string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BuilderContext activeNames, double colorEnabled )
			: base( new RealValueEventArgs( colorEnabled ), -10000, 10, -85, Double.NaN )
		{
			currentPath = activeNames;
			keywordsCollection = activeKeywords;
			// For activeKeywords 2 the templates are "Gn3", "{0}" and "Gain {0}"; the short form
			// is fixed and only the other two take the argument.
			versionAndreasonCount = new FormattedLegendCache( new[] { "Gn" + ( activeKeywords + 1 ), "{0}", "Gain {0}" } );

			// Built with string.Empty first; ChangeConnection later fills the same templates with
			// a name.
			SetFunctions( new KnobGenericAssignerFunction( nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, versionAndreasonCount.GetLegends( string.Empty ), this ),
							new OffsetRealSnapshotStorageGenericStorage( this,
							                                             currentPath.AutoSection ),
							new OffsetRelativeMasterSlaveGenericGrouping( this ) );
		}

		/// <summary>
		/// Swaps the displayed legends for ones formatted with nameToken; "Gn3" stays the same
		/// whatever name is given.
		/// </summary>
		public void ChangeConnection( string nameToken )
		{
			// The second argument true is passed to ReplaceLegends; its effect depends on that
			// method.
			GenericAssignerFunction.ReplaceLegends( versionAndreasonCount.GetLegends( nameToken ), true );
		}


		protected override void UpdateHardware()
		{
			// Forwards the stored activeKeywords, not GenericAssignerFunction.Index.
			currentPath.ShowToolbar( keywordsCollection );
		}
	}

	internal class MenuInfo : BoolGenericFunction
	{
		private readonly BuilderContext currentPath;
		private static readonly FormattedLegendCache lineAvailable = new FormattedLegendCache( new[] { "IN", "IN {0}" } );
		private readonly int keywordsCollection;

		// ReSharper disable once UnusedParameter.Local
		public MenuInfo( string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BuilderContext activeNames, bool colorEnabled )
			: base( colorEnabled ? BoolValueEventArgs.True : BoolValueEventArgs.False, false )
		{
			currentPath = activeNames;
			keywordsCollection = activeKeywords;
			// For activeKeywords 0 the cache receives 1. Plain snapshot storage and link-style
			// grouping, unlike the offset variants used by the real-valued channel functions.
			SetFunctions( new SwitchGenericAssignerFunction( nameToken, reasonCount, syncObjectLength, activeKeywords, lineAvailable.GetLegends( keywordsCollection + 1 ), this ),
							new SnapshotStorageGenericStorage( this, currentPath.AutoSection ),
							new LinkToMasterSlaveGenericGrouping( this ) );
		}

		protected override void UpdateHardware()
		{
			currentPath.LoadReference( keywordsCollection );
		}
	}

	internal class ConfigStream : RealGenericFunction
	{
		/// <summary>
		/// Built once from the standard bandwidth legends, adding " {0}" to each so the channel
		/// number can be filled in.
		/// </summary>
		private static readonly FormattedLegendCache lineAvailable = new FormattedLegendCache( StandardLegends.BandwidthLegends.Select( nameToken => nameToken + " {0}" ).ToArray() );
		private readonly BuilderContext currentPath;

		// ReSharper disable once UnusedParameter.Local
		public ConfigStream( string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BuilderContext activeNames, double colorEnabled )
			: base( new RealValueEventArgs( colorEnabled ), 0.1, 1, Double.NaN, Double.NaN )
		{
			currentPath = activeNames;

			// Q display, with the same offset snapshot storage and relative grouping as
			// ClientSettings.
			SetFunctions( new KnobGenericAssignerFunction( nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsQ, lineAvailable.GetLegends( activeKeywords + 1 ), this ),
							new OffsetRealSnapshotStorageGenericStorage( this, currentPath.AutoSection ),
							new OffsetRelativeMasterSlaveGenericGrouping( this ) );
		}
		protected override void UpdateHardware()
		{
			// Same forwarding call as ClientSettings, so both functions reach ShowTextFile with
			// their assigner Index.
			currentPath.ShowTextFile( GenericAssignerFunction.Index );
		}
	}
}

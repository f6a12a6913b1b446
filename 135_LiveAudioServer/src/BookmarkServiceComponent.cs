/*
 * Three MEF-exported NetworkTreeDriveConverter parts each build one output-only usage function per
 * signal direction from an injected dual-domain usage reporter, and UsageFunctionsImporter is a
 * server bootstrap component that derives from InitComponentImporter over that part type. Every
 * function shares the DualDomainUsageFunction base, which subscribes to the reporter's
 * UsageChanged event. On each change it rebuilds the travel range if the direction's maximum
 * bandwidth moved, then lets the subclass send its integer to displays only when that integer
 * differs from the last one sent. The headroom function also posts a status bar warning when
 * headroom first reaches zero while channels are in use.
 */
using PRIRORA.BulkIO;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.ComponentModel.Composition;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
	/// <summary>
	/// An aggregator resource aspect that reports the total allocated bandwidth for the channels.
	/// </summary>
	[Export(typeof(NetworkTreeDriveConverter))]
	internal sealed class AllocatedUsageFunctions :
		NetworkTreeDriveConverter
	{
		/// <summary>
		/// Builds the allocated-usage functions for receive and transmit, all bound to the injected
		/// allocated-usage reporter.
		/// </summary>
		[ImportingConstructor]
		private AllocatedUsageFunctions (AggregatedAllocatedResourcesUsageReporter usageReporter)
		{
			// The factory carries the reporter so that its CreateFunction method group can be
			// passed to ForEachDirection, which supplies only the direction.
			var factory = new FunctionFactory ();
			factory.usageReporter = usageReporter;

			SignalDirections.ForEachDirection (factory.CreateFunction);
		}

		private sealed class AllocatedUsageFunction :
			DualDomainUsageFunction
		{
			/// <summary>
			/// Null until the first send, so the UpdateDisplay run from InitialiseOutput always
			/// sends a value.
			/// </summary>
			private uint? lastValue;

			public AllocatedUsageFunction (AggregatedAllocatedResourcesUsageReporter usageReporter,
					SignalFlows direction) : base ("AllocatedUsage", direction, DisplayAs.Integer, usageReporter)
			{
				InitialiseOutput ();
			}

			protected override void UpdateDisplay ()
			{
				uint allocated = DirectionUsage.ChannelsInUse;

				// Suppresses repeat sends: if 12 channels were last sent and 12 are still
				// allocated, nothing goes to the displays.
				if (lastValue.HasValue && lastValue == allocated)
				{
					return;
				}

				SendToDisplays (new IntValueEventArgs ((int)allocated));
				lastValue = allocated;
			}
		}
		private sealed class FunctionFactory
		{
			public AggregatedAllocatedResourcesUsageReporter usageReporter;

			public void CreateFunction (SignalFlows direction)
			{
				// The instance is not stored here; the UsageChanged subscription made in the base
				// constructor keeps it reachable from the reporter.
				new AllocatedUsageFunction (usageReporter, direction);
			}
		}
	}


	/// <summary>
	/// An aggregator resource aspect that reports the remaining projected bandwidth headroom for the channels.
	/// </summary>
	[Export(typeof(NetworkTreeDriveConverter))]
	internal sealed class ProjectedHeadroomFunctions :
		NetworkTreeDriveConverter
	{
		[ImportingConstructor]
		private ProjectedHeadroomFunctions (AggregatedProjectedResourcesUsageReporter usageReporter)
		{
			var factory = new FunctionFactory ();
			factory.usageReporter = usageReporter;

			SignalDirections.ForEachDirection (factory.CreateFunction);
		}

		private sealed class ProjectedHeadroomFunction :
			DualDomainUsageFunction
		{
			private uint? lastValue;

			/// <summary>
			/// Unlike the other two functions, this one accepts any
			/// IReportsDualDomainResourcesUsage, not only a concrete reporter.
			/// </summary>
			public ProjectedHeadroomFunction (IReportsDualDomainResourcesUsage usageReporter,
					SignalFlows direction) : base ("ProjectedHeadroom", direction, DisplayAs.Integer, usageReporter)
			{
				InitialiseOutput ();
			}

			protected override void UpdateDisplay ()
			{
				// The usage is read once so that headroom and ChannelsInUse come from the same
				// snapshot.
				BandwidthUsage usage = DirectionUsage;
				uint headroom = usage.Headroom;

				if (lastValue.HasValue && lastValue == headroom)
				{
					return;
				}

				SendToDisplays (new IntValueEventArgs ((int)headroom));
				lastValue = headroom;

				// Because unchanged headroom returns early above, this warns once per drop to
				// zero, for example on 3 to 0 but not on a later event still at 0. Zero headroom
				// with no channels in use gives no warning.
				if (headroom == 0 && usage.ChannelsInUse != 0)
				{
					// Warn when all the channels are used.
					StatusBar.SendMessage (new WarningMsgEventArgs ("All Dante dual-domain "
							+ DirectionName + " have now been used.", MsgAssignerArgs.StatusMessageDuration.Long, Guid.Empty));
				}
			}
		}

		private sealed class FunctionFactory
		{
			public AggregatedProjectedResourcesUsageReporter usageReporter;

			public void CreateFunction (SignalFlows direction)
			{
				new ProjectedHeadroomFunction (usageReporter, direction);
			}
		}
	}

    /// <summary>
    /// Server bootstrap component whose only own work is to trace its construction.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
	internal sealed class UsageFunctionsImporter :
		InitComponentImporter<NetworkTreeDriveConverter>,
		IServerBootstrapComponent
	{
         
        [ImportingConstructor]
		private UsageFunctionsImporter()
		{
			TraceConstruction();
		}


        /// <summary>
        /// The cast routes the call to the extension method defined for IServerBootstrapComponent.
        /// </summary>
        public void TraceConstruction()
		{
			((IServerBootstrapComponent)this).TraceConstructionExtension();
		}
	}

	/// <summary>
	/// An aggregator resource aspect that reports the total projected bandwidth for all audio channels.
	/// </summary>
	[Export(typeof(NetworkTreeDriveConverter))]
	internal sealed class ProjectedUsageFunctions :
		NetworkTreeDriveConverter
	{
		[ImportingConstructor]
		private ProjectedUsageFunctions (AggregatedProjectedResourcesUsageReporter usageReporter)
		{
			var factory = new FunctionFactory ();
			factory.usageReporter = usageReporter;

			SignalDirections.ForEachDirection (factory.CreateFunction);
		}

		private sealed class ProjectedUsageFunction :
		DualDomainUsageFunction
		{
			private uint? lastValue;

			public ProjectedUsageFunction (AggregatedProjectedResourcesUsageReporter usageReporter,
					SignalFlows direction) : base ("ProjectedUsage", direction, DisplayAs.Integer, usageReporter)
			{
				InitialiseOutput ();
			}

			protected override void UpdateDisplay ()
			{
				// Reads the same ChannelsInUse figure as the allocated function, but from the
				// projected-usage reporter.
				uint projected = DirectionUsage.ChannelsInUse;

				if (lastValue.HasValue && lastValue == projected)
				{
					return;
				}

				SendToDisplays (new IntValueEventArgs ((int)projected));

				lastValue = projected;
			}
		}

		private sealed class FunctionFactory
		{
			public AggregatedProjectedResourcesUsageReporter usageReporter;

			public void CreateFunction (SignalFlows direction)
			{
				new ProjectedUsageFunction (usageReporter, direction);
			}
		}
	}

	/// <summary>
	/// Shared base for the usage functions: it builds the function id, tracks one direction's usage
	/// and keeps the output travel range matched to that direction's maximum bandwidth.
	/// </summary>
	internal abstract class DualDomainUsageFunction :
		OutputOnlyAssignerFunction
	{
		private readonly SignalFlows direction;

		private readonly IReportsDualDomainResourcesUsage usageReporter;
		/// <summary>
		/// Maximum used for the last travel range; null until CollatePrepareData has run.
		/// </summary>
		private int ?lastMaximum;

		protected DualDomainUsageFunction (string functionSetBaseName,
			SignalFlows direction,
			DisplayAs displayAs, IReportsDualDomainResourcesUsage usage) :
			base (
				BuildFunctionId (functionSetBaseName, direction),
				displayAs,
			null)
		{
			PriroraAssert.Assert (!string.IsNullOrEmpty (functionSetBaseName));
			PriroraAssert.Assert (direction != 0);
			PriroraAssert.Assert (usage != null);

			this.direction = direction;

			usageReporter = usage;
			// Subscribing ties each function's lifetime and updates to the reporter.
			usage.UsageChanged += OnUsageChanged;
		}

		private static FunctionId BuildFunctionId (string functionSetBaseName, SignalFlows direction)
		{
			PriroraAssert.Assert (!string.IsNullOrEmpty (functionSetBaseName));
			PriroraAssert.Assert (direction != 0);
			// For example, direction Receive with base name AllocatedUsage gives the id
			// DualDomainRoutingReporting.DanteReceive.AllocatedUsage.
			return new FunctionId (
				string.Format ("DualDomainRoutingReporting.Dante{0}.{1}",
					 direction, functionSetBaseName),
				AssignerRegularity.SharedProject, 0, 0);
		}

		protected void InitialiseOutput ()
		{
			// Subclass constructors call this at their end, so the UpdateDisplay override runs on
			// a fully built subclass object.
			SetOutputValidity (OutputValidity.Constrained, true);
			UpdateDisplay ();
		}

		protected string DirectionName

		{
			get { return direction.DirectionAsString (); }
		}

		protected BandwidthUsage DirectionUsage
		{
			get { return usageReporter.Usage.BandwidthUsageByDanteDirection [direction]; }
		}

		protected abstract void UpdateDisplay ();

		private void CheckMaximumChanged ()
		{
			// Re-prepares when no range has been built yet or the maximum moved, for example from
			// 64 to 128, so the travel range can be rebuilt.
			if (!lastMaximum.HasValue || lastMaximum.Value != DirectionUsage.MaximumBandwidth)
			{
				PrepareAgainNoDisplay ();
			}
		}

		protected override void CollatePrepareData ()
		{
			// Creates the prepare data on first use; any other prepare type skips the range setup
			// below.
			if (PrepareData == null)
			{
				PrepareData = new IntPrepareEventArgs ();
			}

			if (PrepareData is IntPrepareEventArgs prepareData)
			{
				// The travel range runs from 0 to the direction's maximum bandwidth, and that
				// maximum is recorded for CheckMaximumChanged.
				lastMaximum = (int)DirectionUsage.MaximumBandwidth;
				prepareData.TravelMin = 0;
				prepareData.TravelMax = lastMaximum.Value;
			}

			base.CollatePrepareData ();
		}

		private void OnUsageChanged (object o, EventArgs e)
		{
			// The range check runs before the display update so that the new value is sent against
			// a current range.
			CheckMaximumChanged ();
			UpdateDisplay ();
		}
	}

	internal static class SignalDirections
	{
		/// <summary>
		/// Receive is handled before Transmit, the order in which ForEachDirection calls its
		/// action.
		/// </summary>
		private static readonly SignalFlows [] directions = new SignalFlows []
		{
			SignalFlows.Receive,
			SignalFlows.Transmit,
		};

		public static void ForEachDirection (Action<SignalFlows> action)
		{
			// Create them for both receive and transmit
			foreach (SignalFlows direction in directions)
			{
				action.Invoke (direction);
			}
		}
	}
}

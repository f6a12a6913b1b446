/*
 * Sets up input leg reordering for a path, with one ConfigTable per routing point, each holding
 * six leg selector knobs plus store and recall preset functions. The preset table is static, so
 * all instances share the same four presets, created by whichever instance is constructed first.
 * Construction only builds the tables; routing point IO objects are attached later, once the
 * regularity has been created, by matching DriveDictionary entries on the path's ShowDevice. After
 * that, leg count changes from the IO enable or disable selectors, and selector changes reach the
 * IO as leg mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Path = PRIRORA.AudioServer.PathLib.Path;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.Utils;

namespace AudioServer
{
	class BookmarkManager : BuilderLoader
	{
		#region constructor and private static methods

		/// <summary>
		/// Fixes the selector array size and the highest leg index accepted by SetPathLegInputLeg.
		/// </summary>
		public const int MaxLegs = 6;
		/// <summary>
		/// Leg counts below this leave every selector disabled, so reordering applies only from
		/// three legs upward.
		/// </summary>
		public const int MinSplitLegs = 3;

		private const int PresetCount = 4;

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("InputReorderProcessingBlock");

		private readonly Path path;

		// maps path basic routing points specialized Routings for this reordering
		private readonly Dictionary<RoutingAssignerArgs.RoutingPoint, ConfigTable> reorderings =
			new Dictionary<RoutingAssignerArgs.RoutingPoint, ConfigTable>();

		/// <summary>
		/// Keyed 1 to PresetCount; CopyPreset traces an error for any preset number outside that
		/// range.
		/// </summary>
		private static Dictionary<int, FileSettings> presets = null;

		// this hard-coded assumes path can never have more than 2 routing points
		private static readonly RoutingAssignerArgs.RoutingPoint[] routingPoints = {
			RoutingAssignerArgs.RoutingPoint.RoutingPoint_InputA,
			RoutingAssignerArgs.RoutingPoint.RoutingPoint_InputB };

		private static void CreatePresets()
		{
			presets = new Dictionary<int, FileSettings>();
			for (int preset = 1; preset <= PresetCount; preset++)
			{
				presets[preset] = new FileSettings(preset, AutoSection.Input,
					LedColourType.White);
			}
		}

		public BookmarkManager(AssignerRegularity regularity, int blockNumber, AutoSection autoSection,
			Path path, LedColourType ledColour = LedColourType.White)
			: base(regularity, blockNumber, autoSection, ledColour)
		{
			if (presets == null) // then we are first one to be constructed for either X or Y axis
			{
				CreatePresets();
			}
			this.path = path;

			foreach (RoutingAssignerArgs.RoutingPoint routingPoint in routingPoints)
			{
				string routingPointName = null;
				// Only the two listed routing points get a display name; any other value gets no
				// ConfigTable and is traced instead.
				switch (routingPoint)
				{
					case RoutingAssignerArgs.RoutingPoint.RoutingPoint_InputA:
						routingPointName = "Input A";
						break;

					case RoutingAssignerArgs.RoutingPoint.RoutingPoint_InputB:
						routingPointName = "Input B";
						break;
				}
				if (routingPointName != null)
				{
					reorderings.Add(routingPoint, new ConfigTable(regularity, blockNumber,
						routingPointName, this));
				}
				else
				{
					trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
						"Cannot create re-ordering for path routing point {0}.", routingPoint);
				}
			}

			// Attaching is deferred to this callback; until it runs, each ConfigTable has no IO
			// and drops leg changes.
			DiskLoader.IncreaseProject.CallWhenRegularityCreated(regularity, this.AttachRoutingPoints);
		}

		#endregion

		private void AttachRoutingPoints(AssignerRegularity regularity)
		{
			// For any other path type nothing is attached, and the selectors stay disabled as the
			// ConfigTable constructor left them.
			if (!(path is SelectionResolver))
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"Couldn't find MasterPath for path {0}.", path);
				return;
			}

			foreach (DriveDictionary routingPointIO in ((SelectionResolver)path).ShowDevice.OfType<DriveDictionary>())
			{
				ConfigTable reordering;
				// IO objects for routing points that have no ConfigTable are skipped.
				if (reorderings.TryGetValue(routingPointIO.RoutingPoint, out reordering))
				{
					reordering.AttachRoutingPoint(routingPointIO);
				}
			}
		}

		#region private types

		public class ConfigTable
		{
			#region constructors

			public ConfigTable(AssignerRegularity regularity, int blockNumber, string routingPointName, ProcessingBlock block)
			{
				// Each leg index serves both as the selector's sub index and as the path leg it
				// controls.
				for (int leg = 0; leg < MaxLegs; leg++)
				{
					block.StoreFunction(this.legSelectors[leg] =
						new DeviceEditor("LegSelect" + routingPointName, regularity, blockNumber, leg,
							block.AutoSection, leg, this));
				}

				// Starts with every selector disabled and pinned to its own leg, because the real
				// leg count is not known until an IO is attached.
				UpdateLegSelectors(0);

				// The store and recall functions get this table as owner and are not kept in a
				// field here; their input calls back into CopyPreset.
				new ConditionResolver("StoreInputOrderPreset" + routingPointName, regularity, blockNumber, 0, this, PresetCount);
				new PathSite("RecallInputOrderPreset" + routingPointName, regularity, blockNumber, 0, this, PresetCount);
			}
			#endregion

			public void CopyPreset(BookmarkManager.CopyDirection direction, int preset)
			{
				FileSettings presetBlock;
				if (BookmarkManager.presets.TryGetValue(preset, out presetBlock))
				{
					// The knobs are indexed 0 to MaxLegs - 1, so each preset must hold at least
					// six of them.
					NodeResolver[] knobs = presetBlock.SelectComponent;
					for (int leg = 0; leg < MaxLegs; leg++)
					{
						// depending on direction, need to copy from knob to function or vice versa
						if (direction == BookmarkManager.CopyDirection.PathToNode)
						{
							knobs[leg].SetValue(this.legSelectors[leg].CurrentRealValue);
						}
						else if (direction == BookmarkManager.CopyDirection.NodeToPath)
						{
							this.legSelectors[leg].SetValue(knobs[leg].CurrentRealValue);
						}
					}
				}
				else
				{
					trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
						"Failed to find preset block {0}.", preset);
				}
			}

			public void AttachRoutingPoint(DriveDictionary io)
			{
				routingPointIO = io;
				routingPointIO.NumLegsChanged += this.OnNumLegsChanged;
				// Subscribes before applying the current count, so later leg count changes keep
				// the selectors in step too.
				UpdateLegSelectors(routingPointIO.NumLegs());
			}

			public void SetPathLegInputLeg(int pathLeg, int inputLeg)
			{
				// Calls that arrive before AttachRoutingPoint are dropped without a trace.
				if (this.routingPointIO != null)
				{
					if (pathLeg >= MaxLegs || inputLeg >= MaxLegs)
					{
						trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
							"SetPathLegInputLeg passed invalid leg(s): pathLeg {0}, inputLeg {1}.",
							pathLeg, inputLeg);
						return;
					}
					this.routingPointIO.SelectBitmap(pathLeg, inputLeg);
				}
			}

			#region private

			private DriveDictionary routingPointIO;

			private readonly DeviceEditor[] legSelectors =
				new DeviceEditor[MaxLegs];

			private void UpdateLegSelectors(int numLegs)
			{
				int selectableLegs = numLegs;
				// Example: 4 legs enables selectors 0 to 3, each ranging 0 to 3, and disables
				// selectors 4 and 5, fixed at 4 and 5. With 2 or 7 legs all six are disabled, each
				// fixed at its own index.
				if (selectableLegs > MaxLegs || selectableLegs < MinSplitLegs)
				{
					selectableLegs = 0;
				}
				for (int leg = 0; leg < selectableLegs; leg++)
				{
					legSelectors[leg].SetGroupedMinMax(0, selectableLegs - 1);
					legSelectors[leg].GenericAssignerFunction.SetValidity(true);
				}
				for (int leg = selectableLegs; leg < MaxLegs; leg++)
				{
					legSelectors[leg].GenericAssignerFunction.SetValidity(false);
					legSelectors[leg].SetGroupedMinMax(leg, leg);
				}
			}

			private void OnNumLegsChanged(object sender, LegsConfigChangeEventArgs e)
			{
				// The event's Count goes through the same range check as the count read when
				// attaching.
				UpdateLegSelectors(e.Count);
			}

			#endregion
		}

		public enum CopyDirection
		{
			PathToNode,  // from path legs to array of knobs for each leg
			NodeToPath   // from array of knobs to path legs
		}

		#endregion
	}
}

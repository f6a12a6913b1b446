/*
 * Singleton that tracks tile swapping across channel tiles. The constructor makes one swap
 * function per channel tile, keyed by tile id, and maps every tile to itself. It also records a
 * below-screen swap target for the left group and one for the other group. SwapFromTile turns
 * swapping on or off for the originating tile's screen group. It sets LEDs and enable states,
 * resets that group's mapping, pairs the origin with the target when turning on, and then notifies
 * LayerManager and OnSwapEvent. Lookups read the current mapping. Swap mode rerouting is wired
 * separately by CreateSwapModeFunctions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib.Swap
{
	public class SwapManager : Singleton<SwapManager>
	{
		/// <summary>
		/// These are group names for swap mode rerouting: each bay's group moves its swap point
		/// onto one of the two switch groups.
		/// </summary>
		private const string Dict = "ChanTileBayFunctions";
		private const string Active = "SwapSwitchGroup.Bank";
		private const string Root = "SwapSwitchGroup.Tile";
		private const string Dest= "SwapSwitchSwapPoint";
		
		private static readonly SeverityTraceSource Trace = new SeverityTraceSource(nameof(SwapManager), SourceLevels.Warning);
		/// <summary>
		/// If several below-screen tiles fall in one group, the last one iterated wins. The value
		/// stays 0 if the group has none.
		/// </summary>
		private readonly int swapLowerTileId;
		private readonly int swapUpperTileId;
		private readonly Dictionary<int, DisableableAssignerFunction> toTileFunctionTable = new Dictionary<int, DisableableAssignerFunction>();
		/// <summary>
		/// Maps each tile id to its current swap partner, or to itself when not swapped.
		/// </summary>
		private readonly Dictionary<int, int> cloneTileTable = new Dictionary<int, int>();
		
		public SwapManager()
		{
			foreach(var aBay in ConsoleHardwareConfigStore.GetTileConfigs().Where(tile => tile.TileType.IsChannelTileType()).Select(tile => tile.Regular))
			{
				var aTileId = ConsoleHardwareConfigStore.GetTileIdFromBayRegular(aBay);
				// Bays without a tile id get no swap function and no mapping entry.
				if(aTileId == null)
				{
					Trace.TraceEvent(TraceEventType.Information, 0, "Unable to determine tileId for bay {0}", aBay);
					continue;
				}

				toTileFunctionTable[aTileId.Value] = new SwapTileFunction("SwapPressTile", AssignerRegularity.PerBay, aBay, 0);
				var aSingleChannelTileConsole = ConsoleHardwareConfigStore.IsSingleChannelTileConsole();
				// Below-screen tiles, and every tile on a single-channel-tile console, start
				// disabled.
				if (IsTileBelowScreen(aTileId.Value) || aSingleChannelTileConsole)
					toTileFunctionTable[aTileId.Value].SetEnable(FunctionEnableState.Disabled);
				if (IsTileBelowScreen(aTileId.Value))
				{
					if (IsTileIdInLeftScreenGroup(aTileId.Value))
						swapLowerTileId = aTileId.Value;
					else
						swapUpperTileId = aTileId.Value;
				}
				cloneTileTable[aTileId.Value] = aTileId.Value;
			}
			Trace.TraceEvent(TraceEventType.Information, 0, "Swap manager constructed, LeftTile is {0} right tile is {1}", swapLowerTileId, swapUpperTileId);
		}

		/// <summary>
		/// Raised after each SwapFromTile, once LayerManager has been notified.
		/// </summary>
		public event OnSwap OnSwapEvent;
		public delegate void OnSwap();

		/// <summary>
		/// The constructor does not create these, so this must be called for swap mode changes to
		/// reroute anything.
		/// </summary>
		public void CreateSwapModeFunctions()
		{
			var aSwapModeFunction = new SwapModeFunction("SwapModeFunction", AssignerRegularity.PerConsole, 0, 0);
			var aSwapModeControl = new AutoEventAssignerControl("SwapModeControl", AssignerRegularity.PerConsole, 0, 0);
			aSwapModeControl.DisplayChanged += OnSwapModeChanged;
			Assigner.TheAssigner.Assign(aSwapModeControl, aSwapModeFunction.GenericAssignerFunction);
		}

		private void OnSwapModeChanged(object sender, ValueEventArgs e)
		{
			var aSwapMode = e as EnumValueEventArgs<SwapMode>;
			// Args of any other type are logged as an error and change nothing.
			if(aSwapMode == null)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "SwapMode args were null");
				return;
			}

			Trace.TraceEvent(TraceEventType.Information, 0, "SwapMode set to {0}", aSwapMode.EnumValue);
			foreach(var aBay in ConsoleHardwareConfigStore.GetTileConfigs().Where(tile => tile.TileType.IsChannelTileType()).Select(tile => tile.Regular))
			{
				var aFunctionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(new FunctionGroupId(Dict, AssignerRegularity.PerBay, aBay, 0));
				string aToEnd;
				switch(aSwapMode.EnumValue)
				{
					case SwapMode.Bank:
						aToEnd = Root;
						break;
					case SwapMode.Tile:
						aToEnd = Active;
						break;
					default:
						// Any other mode value throws partway through the loop, leaving earlier
						// bays already swapped.
						throw new ArgumentOutOfRangeException();
				}

				var aToName = new FunctionGroupId(aToEnd, AssignerRegularity.PerBay, aBay, 0);
				aFunctionGroup.Swap(Dest, aToName);
			}
		}

		public void SwapFromTile(bool swapActive, int originatingTileId)
		{
			Trace.TraceEvent(TraceEventType.Information, 0, "SwapFromTile active: {0} from: {1}", swapActive, originatingTileId);
			if (swapActive)
				SwapFunctionsOn(originatingTileId);
			else
				SwapFunctionsOff(originatingTileId);
			OnSwapEvent?.Invoke();
		}

		public int GetSwappedTileId(int tileId)
		{
			// Tiles absent from the table fall back to the given id.
			return cloneTileTable.TryGetValueOrDefault(tileId, tileId);
		}

		private void RestoreSwapDictionary(bool isLeftScreen)
		{
			Trace.TraceEvent(TraceEventType.Information, 0, "Reset swap dictionary for {0}", isLeftScreen);
			// The loop iterates a snapshot, so entries can be reassigned while it runs.
			foreach(var tileTuple in cloneTileTable.ToList())
			{
				if(IsTileIdInLeftScreenGroup(tileTuple.Key) == isLeftScreen)
					cloneTileTable[tileTuple.Key] = tileTuple.Key;
			}
		}

		private static bool IsTileIdInLeftScreenGroup(int tileId)
		{
			var aBayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileId);
			if(aBayRegular == null)
			{
				// A tile with no known bay counts as left-group.
				Trace.TraceEvent(TraceEventType.Warning, 0, "IsTileIdInLeftScreenGroup: Unable to determine bay regular for tile with ID 0x{0:x4}. Defaulting to left group", tileId);
				return true;
			}

			return ConsoleHardwareConfigStore.TileIsInLeftScreenGroup(aBayRegular.Value);
		}

		private static bool IsTileBelowScreen(int tileId)
		{
			var aBayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileId);
			if(aBayRegular == null)
			{
				// A tile with no known bay counts as not below the screen.
				Trace.TraceEvent(TraceEventType.Warning, 0, "IsTileBelowScreen: Unable to determine bay regular for tile with ID 0x{0:x4}. Defaulting to false", tileId);
				return false;
			}

			return ConsoleHardwareConfigStore.IsTileBelowScreen(aBayRegular.Value);
		}

		private void SwapFunctionsOn(int originatingTileId)
		{
			var aIsOnLeftScreen = IsTileIdInLeftScreenGroup(originatingTileId);
			// For example, origin tile 5 in the left group with swapLowerTileId 9: all left tiles
			// are enabled, tiles 9 and 5 get LED On and the rest Off, and then 5 maps to 9 and 9
			// maps to 5.
			var aSwapTileId = aIsOnLeftScreen ? swapLowerTileId : swapUpperTileId;
			foreach(var keyValuePair in toTileFunctionTable)
			{
				if(IsTileIdInLeftScreenGroup(keyValuePair.Key) != aIsOnLeftScreen)
					continue;

				keyValuePair.Value.SetEnable(FunctionEnableState.Enabled);
				ValueEventArgs aValue;
				if (keyValuePair.Key == aSwapTileId)
					aValue = LedValueEventArgs.On;
				else if (keyValuePair.Key == originatingTileId)
					aValue = LedValueEventArgs.On;
				else
					aValue = LedValueEventArgs.Off;
				keyValuePair.Value.SendToDisplays(aValue);
			}
			// The group is reset before pairing, so a previous partner no longer points at the
			// swap tile.
			RestoreSwapDictionary(aIsOnLeftScreen);
			cloneTileTable[originatingTileId] = aSwapTileId;
			cloneTileTable[aSwapTileId] = originatingTileId;
			Singleton<LayerManager>.Instance.OnSwapEvent();
		}

		private void SwapFunctionsOff(int originatingTileId)
		{
			var aIsOnLeftScreen = IsTileIdInLeftScreenGroup(originatingTileId);
			foreach(var toTileFunction in toTileFunctionTable)
			{
				if (IsTileIdInLeftScreenGroup(toTileFunction.Key) != aIsOnLeftScreen)
					continue;
				toTileFunction.Value.SendToDisplays(LedValueEventArgs.Off);
				// Only below-screen tiles return to disabled; the other tiles keep their enabled
				// state.
				if(IsTileBelowScreen(toTileFunction.Key))
				{
					toTileFunction.Value.SetEnable(FunctionEnableState.Disabled);
				}
			}
			RestoreSwapDictionary(aIsOnLeftScreen);
			Singleton<LayerManager>.Instance.OnSwapEvent();
		}

		public int? GetSwappedBayRegular(int bayRegular)
		{
			// Converts bay to tile, applies the swap mapping, and converts back. If either
			// conversion fails it logs through System.Diagnostics.Trace and returns null.
			var aTileId = ConsoleHardwareConfigStore.GetTileIdFromBayRegular(bayRegular);
			if (aTileId == null)
			{
				System.Diagnostics.Trace.TraceWarning($"Unable to determine tileID for bayRegular {bayRegular}");
				return null;
			}
			var aSwapTileId = GetSwappedTileId(aTileId.Value);
			var aSwapRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(aSwapTileId);
			if (aSwapRegular == null)
			{
				System.Diagnostics.Trace.TraceWarning($"Unable to determine bayRegular for tileId {aSwapTileId}");
				return null;
			}
			return aSwapRegular.Value;
		}
	}
}

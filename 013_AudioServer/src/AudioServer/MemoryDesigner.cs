/*
 * Exposes the mapping area as an enum-valued generic function whose value is kept in snapshots,
 * and raises MappingAreaModeModified each time the base class pushes a value to hardware. The
 * constructor installs an assigner function, snapshot storage in the owner's AutoSection and no
 * grouping, then builds one switch for each valid mapping area. Each switch matches on that area's
 * description text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;

namespace AudioServer
{
	/// <summary>
	/// Has a list of keywords so can replace them when needed
	/// Also holds the snapshot function for the mode
	/// </summary>
	internal class MemoryDesigner : EnumGenericFunction<DbSoundscapeMappingArea>
	{
		/// <summary>
		/// Initial value handed to the base: Area1.
		/// </summary>
		private static readonly EnumValueEventArgs<DbSoundscapeMappingArea> DefaultEnumValueEventArgs = EnumValueEventArgs<DbSoundscapeMappingArea>.GetEnumValueEventArgs(DbSoundscapeMappingArea.Area1);
		/// <summary>
		/// Built from the same list CreateSwitches walks, so each area has exactly one keyword, its
		/// description.
		/// </summary>
		private readonly Dictionary<DbSoundscapeMappingArea, string[]> _keywordsMap = AllValidDbSoundscapeMappingArea.MappingAreas.ToDictionary(area => area, area => new[] { area.ToDescription() });

		public event EventHandler MappingAreaModeModified;

		public MemoryDesigner(string name, AssignerRegularity regularity, int regular, string[] keywords, DockingPaneDesigner owner)
			: base(DefaultEnumValueEventArgs, null, false)
		{
			SetFunctions(new EnumGenericAssignerFunction<DbSoundscapeMappingArea>(name, regularity, regular, 0, keywords, this, DisplayAs.DisplayAsEnum),
			             new SnapshotStorageGenericStorage(this, owner.AutoSection, null),
			             new NoGenericGrouping(this));
			// Must follow SetFunctions, because CreateSwitches reads GenericAssignerFunction's Id
			// and Name.
			CreateSwitches();
		}

		protected override void UpdateHardware()
		{
			MappingAreaModeModified?.Invoke(this, EventArgs.Empty);
		}

		private void CreateSwitches()
		{
			foreach (DbSoundscapeMappingArea mappingArea in AllValidDbSoundscapeMappingArea.MappingAreas)
			{
				string[] strings;
				if (_keywordsMap.TryGetValue(mappingArea, out strings))
				{
					// Switch name is the function name plus "Switch" plus the area's int value,
					// e.g. "MapSwitch2" for name "Map" and an area whose value is 2.
					new EnumToSwitch<DbSoundscapeMappingArea>(GenericAssignerFunction.Id,
						                                          GenericAssignerFunction.Name + "Switch" + (int) mappingArea, 
						                                          strings, mappingArea);
				}
			}
		}
	}
}

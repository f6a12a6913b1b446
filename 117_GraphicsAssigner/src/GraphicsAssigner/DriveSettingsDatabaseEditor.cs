using System;
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
	/// <summary>
	/// Contains the conversion
	/// between SoftKeyFunctionMenus and AssignerFunctions
	/// </summary>
	internal static class DriveSettingsDatabaseEditor
	{
		/// <summary>
		/// Registers the SoftKeyFunctionList as Context Value for the SoftKeyFunctionMenuItem
		/// </summary>
		/// <param name="menuItem">The menu item to set the context display of</param>
		/// <param name="contextDisplays">A dictionary of context display texts by regularity and regular</param>
		public static void RegisterTreeNode(this MiscAssignerArgs.SoftKeyFunctionMenuItem menuItem,
			Dictionary<Tuple<AssignerRegularity, int>, string> contextDisplays)
		{
			PriroraAssert.Assert(menuItem != null);
			PriroraAssert.Assert(contextDisplays != null);

			// Number items take the path label directly and skip the dictionary lookup.
			if (menuItem.IsDisplayNumber)
			{
				menuItem.ContextDisplay = PathLabelsMonitor.GetPathLabel(menuItem.Regularity, menuItem.Regular);
				return;
			}

			// If AssignerRegularity, regular combination exists, use
			// if not return string.Empty
			var ident = Tuple.Create(menuItem.Regularity, menuItem.Regular);
			// A missing regularity and regular pair gives an empty context display, never an
			// exception.
			menuItem.ContextDisplay = contextDisplays.ContainsKey(ident) ? contextDisplays[ident] : string.Empty;
		}
	}
}

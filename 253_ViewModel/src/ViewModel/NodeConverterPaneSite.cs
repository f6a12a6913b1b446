/*
 * Builds the rehearse mode soft key menu from fixed data: one global switch followed by one key
 * per recorder slot. All keys target the Recorder regularity, and slot keys share a single
 * function name, told apart by the slot number that EditConfig passes on.
 */
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
	// -----------------------------------------------------------------------
	/// <summary>
	/// Generates the rehearse mode soft key menu.
	/// </summary>
	// -----------------------------------------------------------------------
	internal sealed class NodeConverterPaneSite : AssemblyContextPaneSite
	{
		// ========================================
		// Constants
		// ========================================
		private const int syncObjectCount = 8;
		private const AssignerRegularity parentWindow = AssignerRegularity.Recorder;
		private const AssignerFunctionLocation activeOptions = AssignerFunctionLocation.PathSelectSoftKeys;
		private const string handlerSet = "RecorderSlotRehearseEngaged";

		// ========================================
		// Public methods
		// ========================================
		// Construct rehearse mode soft key menu
		public static SoftKeyFunctionMenuNode SortContext()
		{
			var softKeyMenu = AssemblyContextPaneSite.DisableBookmark("Rehearse Mode");

			// The global switch uses the strip soft key location, unlike the slot keys, which use
			// activeOptions.
			softKeyMenu.AddChild(
				new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("Global", "GlobalRehearseModeSwitch", parentWindow, 0, 0, AssignerFunctionLocation.StripSoftKeys, false, "")));

			// Slots run from 1 to 8, so the menu ends with keys labelled "1" to "8"; the query
			// runs lazily inside the foreach.
			var buttons = from slot in Enumerable.Range(1, 8)
			              select ChangeGroup(slot);
			foreach (var button in buttons)
			{
				softKeyMenu.AddChild(new SoftKeyFunctionMenuNode(button));
			}

			return softKeyMenu;
		}

		// ========================================
		// Private methods
		// ========================================
		// Construct individual rehearse slot menu item
		private static SoftKeyFunctionMenuItem ChangeGroup(int childHandler)
		{
			var displayName = childHandler.ToString(CultureInfo.InvariantCulture);
			// The slot number is both the display name and the fifth item argument, so key "3"
			// carries 3.
			return EditConfig(displayName, handlerSet, childHandler);
		}

		// Construct rehearse mode menu items
		private static SoftKeyFunctionMenuItem EditConfig(string childHandler, string sessionPosition, int idInstance = 0)
		{
			// Slot items leave the fourth argument at 0 and put the slot number in the fifth.
			return new SoftKeyFunctionMenuItem(
				childHandler,
				sessionPosition,
				parentWindow,
				0,
				idInstance,
				activeOptions,
				false,
				"");
		}
	}
}

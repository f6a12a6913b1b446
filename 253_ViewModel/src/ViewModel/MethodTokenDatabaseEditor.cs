namespace ViewModel
{
	using System.Globalization;
	using System.Linq;

	using PRIRORA.Assigner;
	using PRIRORA.NetworkTypes;
	using PRIRORA.ViewModel.MenuLists;
	using PRIRORA.UIFramework;
	
	/// <summary>
	/// Builds the "Rehearse Mode" menu of global, per-recorder and per-recorder-group rehearse
	/// keys; all use regularity Ml at CrewComm.
	/// </summary>
	internal sealed class MethodTokenDatabaseEditor : PathSettingsDatabaseEditor
	{
		/// <summary>
		/// Recorder slots 1 to 8 each get their own key.
		/// </summary>
		private const int propStoreCount = 8;

		private const AssignerRegularity keywordsCount = AssignerRegularity.Ml;

		private const AssignerFunctionLocation nameCache = AssignerFunctionLocation.CrewComm;

		private const string currentVariable = "RecorderSlotRehearseEngaged";

		public MethodTokenDatabaseEditor()
		{
		}

		/// <summary>
		/// Either option group may be absent; with neither enabled an empty "Rehearse Mode" node is
		/// returned.
		/// </summary>
		public static MenuListNode SortWindow()
		{
			var initialChild = IncreaseAssembly("Rehearse Mode");

			// Add the item to turn rehearse mode on and off for ALL recorders
			if (Options.Options.HasPerRecorderRehearseMode)
			{
				initialChild.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Global", "PressHold.GlobalRehearseMode", AssignerRegularity.Ml, 0, 0, AssignerFunctionLocation.CrewComm, false, null, null, null)));

				// Add the item to turn rehearse mode on and off for a specific recorder on a per-recorder basis
				foreach (MiscAssignerArgs.SoftKeyFunctionMenuItem item in Enumerable.Range(1, propStoreCount).Select(CloneIcon))
				{
					initialChild.AddChild(new FunctionMenuListNode(item));
				}
			}

			// Add the item to toggle whether the UI should enter rehearse mode when switching to MR.
			if (Options.Options.HasGlobalRecordReturnInSwitching)
			{
				initialChild.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem("Global Reh Enabled", "PressHold.RehearseMode", AssignerRegularity.Ml, 0, 0, AssignerFunctionLocation.CrewComm, false, null, null, null)));

				// Add the item to toggle whether a specific recorder-group's UI should enter rehearse mode when switching to MR
				for (var groupId = 1; groupId <= 4; groupId++)
				{
					initialChild.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(string.Format("Reh Group {0} Enabled", groupId),
						string.Format("PressHold.RehearseGroup{0}", groupId), AssignerRegularity.Ml, 0, 0,
						AssignerFunctionLocation.CrewComm, false, null, null, null)));
				}
			}

			return initialChild;
		}

		/// <summary>
		/// Slot n gets label "n" with n passed in the fifth argument, so all slots share one
		/// function name, e.g. slot 3 is label "3" with value 3.
		/// </summary>
		private static MiscAssignerArgs.SoftKeyFunctionMenuItem CloneIcon(int outputID)
		{
			return ViewPartition(outputID.ToString(CultureInfo.InvariantCulture), currentVariable, outputID);
		}

		/// <summary>
		/// The fourth argument is always 0 here; only timerHandle varies, and it defaults to 0.
		/// </summary>
		private static MiscAssignerArgs.SoftKeyFunctionMenuItem ViewPartition(string outputID, string firstLog, int timerHandle = 0)
		{
			var viewPartition = new MiscAssignerArgs.SoftKeyFunctionMenuItem(outputID, firstLog, AssignerRegularity.Ml, 0, timerHandle, AssignerFunctionLocation.CrewComm, false, null, null, null);
			
			return viewPartition;
		}
	}
}

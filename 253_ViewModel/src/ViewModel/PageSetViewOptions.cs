/*
 * Lazily builds the soft key menu tree for monitor functions once per instance and hands it out
 * through MonitorFunctionsBranch. The getter takes a lock and calls SplitToolbox only while the
 * cached node is null, so every caller gets the same tree. SplitToolbox adds one Main Monitor
 * submenu per StudioMonitor regular and one Studio Monitor submenu per Monitor regular. It hands
 * the external source, external sum and source selection submenus to UpdateClient,
 * IncreaseResource and UpdateBuilder. Those three helpers share one layout: 24 numbered sources
 * split into four submenus of six.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Scene.SoftKeys;

namespace ViewModel
{
	/// <summary>Soft key menu options for monitor functions.</summary>
	internal sealed class PageSetViewOptions : XmlFileViewOptions
	{
		#region Private members
		/// <summary>Cached monitor functions node, created once.</summary>
		private MenuListNode wrapperLength;
		/// <summary>Lock object for thread-safe access to the cached node.</summary>
		private readonly object firstId = new object();
		#endregion
		#region Public constructor

		public PageSetViewOptions()
		{
		}
		#endregion
		#region Public properties

		/// <summary>Get the node list to display in the view.</summary>
		public MenuListNode MonitorFunctionsBranch
		{
			get
			{
				// Checking and building under the same lock means a second thread waits for the
				// first build instead of starting another. It also never sees the field set before
				// the children are added.
				lock (firstId)
				{
					if (wrapperLength == null)
					{
						SplitToolbox();
					}
					return wrapperLength;
				}
			}
		}
		#endregion
		#region Private methods

		/// <summary>Create a soft key menu list node for external switchers.</summary>
		private MenuListNode UpdateClient(string nameToken, int reasonCount, int syncObjectLength)
		{
			const AssignerRegularity gridSizeCore = AssignerRegularity.StudioMonitor;
			// reasonCount is the monitor number and syncObjectLength is the external input number,
			// 1 or 2 as called from SplitToolbox. The node is labelled Ext plus that number.
			MenuListNode monRoot = SaveClient(@"Ext" + syncObjectLength.ToString());
			string fullName = nameToken + @": Ext" + syncObjectLength.ToString();
			// The first child is a single item whose function name ends in Ext plus the input
			// number. It is placed ahead of the four per-source submenus.
			SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem(
				@"External " + syncObjectLength.ToString(),
				@"MonitorSectionMainMonitorSource.Ext" + syncObjectLength.ToString(),
				gridSizeCore, reasonCount, 0, AssignerFunctionLocation.SoftKey, true,
				null, null, fullName);
			monRoot.AddChild(new FunctionMenuListNode(item));

			for (int ix = 0; ix < 4; ++ix)
			{
				// Group ix covers sources ix*6+1 to ix*6+6. For example, ix 0 gives 1-6 and ix 3
				// gives 19-24, so the four groups cover 1 to 24 with no gaps.
				int ixStart = ix * 6 + 1;
				int ixEnd = ixStart + 6 - 1;
				MenuListNode inputMonRoot = SaveClient(@"Ext" + syncObjectLength.ToString() + @": " +
						ixStart.ToString() + @"-" + ixEnd.ToString());
				for (int ixSource = ixStart; ixSource <= ixEnd; ++ixSource)
				{
					// Here the source number is appended to the function name, for example
					// MonitorSectionExternal2Select.7 for Ext2 source 7, and the fifth argument
					// stays 0.
					SoftKeyFunctionMenuItem inputItem = new SoftKeyFunctionMenuItem(
						@"Ext" + syncObjectLength.ToString() + @": " + ixSource.ToString(),
						@"MonitorSectionExternal" + syncObjectLength.ToString() + @"Select." + ixSource.ToString(),
						gridSizeCore, reasonCount, 0, AssignerFunctionLocation.SoftKey, true,
						null, null, fullName + @"-" + ixSource.ToString());
					inputMonRoot.AddChild(new FunctionMenuListNode(inputItem));
				}
				monRoot.AddChild(inputMonRoot);
			}

			return monRoot;
		}

		/// <summary>Create a soft key menu list node for the external sum.</summary>
		private MenuListNode IncreaseResource(string nameToken, int reasonCount, int syncObjectLength)
		{
			const AssignerRegularity gridSizeCore = AssignerRegularity.StudioMonitor;
			MenuListNode sumRoot = SaveClient(@"Ext" + syncObjectLength.ToString() + @" Sum");

			for (int ix = 0; ix < 4; ++ix)
			{
				int ixStart = ix * 6 + 1;
				int ixEnd = ixStart + 6 - 1;
				MenuListNode inputMonRoot = SaveClient(@"Sum: " + ixStart.ToString() + @"-" + ixEnd.ToString());
				for (int ixSource = ixStart; ixSource <= ixEnd; ++ixSource)
				{
					// Unlike UpdateClient, every item here shares one function name, such as
					// MonitorSectionExt1SumSelect for input 1. The source is carried as a
					// zero-based fifth argument: Sum: 1 passes 0 and Sum: 24 passes 23.
					SoftKeyFunctionMenuItem inputItem = new SoftKeyFunctionMenuItem(
						@"Sum: " + ixSource.ToString(),
						@"MonitorSectionExt" + syncObjectLength.ToString() + @"SumSelect",
						gridSizeCore, reasonCount, ixSource - 1, AssignerFunctionLocation.SoftKey, true,
						null, null, nameToken + @": Ext" + syncObjectLength.ToString() + @" Sum-" + ixSource.ToString());
					inputMonRoot.AddChild(new FunctionMenuListNode(inputItem));
				}
				sumRoot.AddChild(inputMonRoot);
			}

			return sumRoot;
		}

		/// <summary>Create a soft key menu list node for monitor inputs.</summary>
		private MenuListNode UpdateBuilder(string nameToken, int reasonCount)
		{
			const AssignerRegularity gridSizeCore = AssignerRegularity.Monitor;
			MenuListNode rulerLength = SaveClient(@"Source");

			for (int ix = 0; ix < 4; ++ix)
			{
				int ixStart = ix * 6 + 1;
				int ixEnd = ixStart + 6 - 1;
				MenuListNode sourceMenuRoot = SaveClient(@"Source: " + ixStart.ToString() + @"-" + ixEnd.ToString());
				for (int ixSource = ixStart; ixSource <= ixEnd; ++ixSource)
				{
					// The function name carries the source number. The monitor name goes in the
					// eighth argument with the last one null, matching the Cut and Dim items of
					// each studio monitor.
					SoftKeyFunctionMenuItem sourceItem = new SoftKeyFunctionMenuItem(
						@"Source: " + ixSource.ToString(),
						@"StudioMonitorMonitorSourceSelect." + ixSource.ToString(), gridSizeCore, reasonCount, 0,
						AssignerFunctionLocation.SoftKey, true, nameToken, null, null);
					sourceMenuRoot.AddChild(new FunctionMenuListNode(sourceItem));
				}
				rulerLength.AddChild(sourceMenuRoot);
			}

			return rulerLength;
		}

		/// <summary>Create the monitor functions menu list node for main and studio monitors.</summary>
		private void SplitToolbox()
		{
			// Repeats the getter's null check, so calling this again on a built tree adds nothing.
			if (wrapperLength == null)
			{
				wrapperLength = SaveClient(@"Monitor Functions");
				// Adds one Main Monitor submenu per number returned for StudioMonitor. Each number
				// is also passed as the fourth item argument of every item in that submenu.
				foreach (int syncObjectLength in AssignerRegularityHelper.AllRegulars(AssignerRegularity.StudioMonitor))
				{
					string nameToken = @"Main Monitor " + syncObjectLength.ToString();
					MenuListNode queueLength = SaveClient(nameToken);
					string fullName = nameToken + @": ";
					SoftKeyFunctionMenuItem cutItem = new SoftKeyFunctionMenuItem(@"Cut",
						@"MonitorSectionMainCutState", AssignerRegularity.StudioMonitor, syncObjectLength, 0,
						AssignerFunctionLocation.SoftKey, true,
						nameToken, null, null);
					queueLength.AddChild(new FunctionMenuListNode(cutItem));
					SoftKeyFunctionMenuItem dimItem = new SoftKeyFunctionMenuItem(@"Dim",
						@"MonitorSectionMainDimState", AssignerRegularity.StudioMonitor, syncObjectLength, 0,
						AssignerFunctionLocation.SoftKey, true,
						nameToken, null, null);
					queueLength.AddChild(new FunctionMenuListNode(dimItem));
					// Ext1 and Ext2 submenus are added for every main monitor, after Cut and Dim.
					queueLength.AddChild(UpdateClient(nameToken, syncObjectLength, 1));
					queueLength.AddChild(UpdateClient(nameToken, syncObjectLength, 2));
					// Only the lowest StudioMonitor number gets the Ext1 Sum submenu. The Ext1 Sum
					// enable item further down uses the same test, so both appear on the same
					// monitor or neither does.
					if (syncObjectLength == AssignerRegularityHelper.Min(AssignerRegularity.StudioMonitor))
					{
						queueLength.AddChild(IncreaseResource(nameToken, syncObjectLength, 1));
					}
					// From here on, items pass the monitor name plus a fixed suffix as the last
					// argument, for example "Main Monitor N: InsertA" for monitor N, and null in
					// the eighth.
					SoftKeyFunctionMenuItem insertAItem = new SoftKeyFunctionMenuItem(@"Insert A",
						@"MonitorSectionMainInsertA", AssignerRegularity.StudioMonitor, syncObjectLength, 0,
						AssignerFunctionLocation.SoftKey, true,
						null, null, fullName + "InsertA");
					queueLength.AddChild(new FunctionMenuListNode(insertAItem));
					SoftKeyFunctionMenuItem insertBItem = new SoftKeyFunctionMenuItem(@"Insert B",
						@"MonitorSectionMainInsertB", AssignerRegularity.StudioMonitor, syncObjectLength, 0,
						AssignerFunctionLocation.SoftKey, true,
						null, null, fullName + "InsertB");
					queueLength.AddChild(new FunctionMenuListNode(insertBItem));
					SoftKeyFunctionMenuItem returnItem =
						new SoftKeyFunctionMenuItem(@"Alt Return", @"MonitorSectionAltStereoReturn",
							AssignerRegularity.StudioMonitor, syncObjectLength, 0, AssignerFunctionLocation.SoftKey,
							true,
							null, null, fullName + "AltReturn");
					queueLength.AddChild(new FunctionMenuListNode(returnItem));
					SoftKeyFunctionMenuItem largeItem = new SoftKeyFunctionMenuItem(@"Alt Input",
						@"MonitorSectionAltMonitor", AssignerRegularity.StudioMonitor, syncObjectLength, 0,
						AssignerFunctionLocation.SoftKey, true,
						null, null, fullName + "AltInput");
					queueLength.AddChild(new FunctionMenuListNode(largeItem));
					if (syncObjectLength == AssignerRegularityHelper.Min(AssignerRegularity.StudioMonitor))
					{
						// This item passes 1 in the fifth argument, where every other item in this
						// submenu passes 0.
						SoftKeyFunctionMenuItem sumCoreItem =
							new SoftKeyFunctionMenuItem(@"Ext1 Sum", @"MonitorSectionExternalSumEnable",
								AssignerRegularity.StudioMonitor, syncObjectLength, 1, AssignerFunctionLocation.SoftKey,
								true, null, null, fullName + "Ext1Sum");
						queueLength.AddChild(new FunctionMenuListNode(sumCoreItem));
					}
					SoftKeyFunctionMenuItem levelMainItem =
						new SoftKeyFunctionMenuItem(@"Recall Main Level Preset",
							@"MonitorSectionMainLevel.RecallPresetLevel", AssignerRegularity.StudioMonitor,
							syncObjectLength, 0,
							AssignerFunctionLocation.SoftKey, true,
							null, null, fullName + "RecallMainLevel");
					queueLength.AddChild(new FunctionMenuListNode(levelMainItem));
					SoftKeyFunctionMenuItem levelAltItem =
						new SoftKeyFunctionMenuItem(@"Recall Alt Trim Level Preset",
							@"MonitorSectionAltTrim.RecallPresetLevel", AssignerRegularity.StudioMonitor,
							syncObjectLength, 0,
							AssignerFunctionLocation.SoftKey, true,
							null, null, fullName + "RecallAltTrimLevel");
					queueLength.AddChild(new FunctionMenuListNode(levelAltItem));
					wrapperLength.AddChild(queueLength);
				}
				// Studio Monitor submenus follow all Main Monitor submenus in the root, one per
				// number returned for Monitor. Each holds Cut, Dim, Talkback, Solo and a Source
				// submenu.
				foreach (int syncObjectLength in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Monitor))
				{
					string nameToken = @"Studio Monitor " + syncObjectLength.ToString();
					MenuListNode queueLength = SaveClient(nameToken);
					SoftKeyFunctionMenuItem cutItem = new SoftKeyFunctionMenuItem(@"Cut",
						@"StudioMonitorCutState", AssignerRegularity.Monitor, syncObjectLength, 0,
						AssignerFunctionLocation.SoftKey, true,
						nameToken, null, null);
					queueLength.AddChild(new FunctionMenuListNode(cutItem));
					SoftKeyFunctionMenuItem dimItem = new SoftKeyFunctionMenuItem(@"Dim",
						@"StudioMonitorDimState", AssignerRegularity.Monitor, syncObjectLength, 0,
						AssignerFunctionLocation.SoftKey, true,
						nameToken, null, null);
					queueLength.AddChild(new FunctionMenuListNode(dimItem));
					SoftKeyFunctionMenuItem muteItem = new SoftKeyFunctionMenuItem(@"Talkback",
						@"StudioMonitorTalkbackState", AssignerRegularity.Monitor, syncObjectLength, 0,
						AssignerFunctionLocation.SoftKey, true,
						nameToken, null, null);
					queueLength.AddChild(new FunctionMenuListNode(muteItem));
					SoftKeyFunctionMenuItem selectItem = new SoftKeyFunctionMenuItem(@"Solo",
						@"StudioMonitorSoloState", AssignerRegularity.Monitor, syncObjectLength, 0,
						AssignerFunctionLocation.SoftKey, true,
						nameToken, null, null);
					queueLength.AddChild(new FunctionMenuListNode(selectItem));
					queueLength.AddChild(UpdateBuilder(nameToken, syncObjectLength));
					wrapperLength.AddChild(queueLength);
				}
			}
		}
		#endregion
	}
}

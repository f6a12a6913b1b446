/*
 * Lazily builds and caches a "Monitor Functions" soft-key tree with one branch per main monitor
 * number and one per studio monitor number. MonitorFunctionsBranch takes a lock and calls
 * NavigateNetwork only while the cached root is null. NavigateNetwork walks
 * AssignerRegularityHelper.AllRegulars for MONITOR and then STUDIO_MONITOR, adding fixed state
 * items to each branch and calling ListReference for two external inputs or QuoteNode for sources.
 * Both helpers split 24 numbered selections into four sub-branches of six and pass the monitor
 * number through to every item.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes.RoutingArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
	internal sealed class NetworkTableGroupAttribute : PageInvokerGroupAttribute
	{
		/// <summary>
		/// Cached root; stays null until the first read of MonitorFunctionsBranch.
		/// </summary>
		private MenuListNode networkLookup = null;

		/// <summary>
		/// Private lock object so that concurrent first reads build the tree only once.
		/// </summary>
		private readonly object variablePosition = new object();
		public NetworkTableGroupAttribute() : base() { }

		#region Public Operations

		public MenuListNode MonitorFunctionsBranch
		{
			get
			{
				lock(variablePosition)
				{
					if (this.networkLookup == null)
					{
						this.NavigateNetwork();
					}

					return this.networkLookup;
				}
			}
		}
		#endregion


		#region Assembler

		/// <summary>
		/// Builds the branch for one external input of a main monitor. handlerCount is the parent
		/// branch label used as a text prefix in each item's last argument, generatorList is the
		/// monitor number, and propStoreLength is the input number, so 1 gives a branch "Ext1". Its
		/// first child selects the input itself, followed by four grouped sub-branches.
		/// </summary>
		private MenuListNode ListReference(string handlerCount, int generatorList, int propStoreLength)
		{

			MenuListNode typeObjectMethod = ExtractAction("Ext" + propStoreLength);

			var infoMethodLength = new SoftKeyFunctionMenuItem("External " + propStoreLength, "MonitorSectionMainMonitorSource.Ext" + propStoreLength, AssignerRegularity.MONITOR, generatorList, 0, AssignerFunctionLocation.ASSIGNER_ROTARY, true,
																null, null, handlerCount + ": Ext" + propStoreLength);
			typeObjectMethod.AddChild(new FunctionMenuListNode(infoMethodLength));

			for (int typeClass = 0; typeClass < 4; typeClass++)
			{
				// For typeClass 0 to 3 this gives ranges 1-6, 7-12, 13-18 and 19-24, labelled like
				// "Ext1: 7-12"; the loop bound 4 and the stride 6 together fix the total at 24
				// selections.
				int propertyName = typeClass * 6 + 1;
				int contextHeight = propertyName + 5;

				MenuListNode infoCount = ExtractAction("Ext" + propStoreLength + ": " + propertyName + "-" + contextHeight);
				for (int x = propertyName; x <= contextHeight; x++)
				{
					// Selection x gets label "Ext1: x" and identifier
					// "MonitorSectionExternal1Select.x"; for example x = 9 on Main Monitor 2 gives
					// the text "Main Monitor 2: Ext1-9".
					var columnCount = new SoftKeyFunctionMenuItem("Ext" + propStoreLength + ": " + x, "MonitorSectionExternal" + propStoreLength + "Select." + x, AssignerRegularity.MONITOR, generatorList, 0, AssignerFunctionLocation.ASSIGNER_ROTARY, true,
																  null, null, handlerCount + ": Ext" + propStoreLength + "-" + x);

					infoCount.AddChild(new FunctionMenuListNode(columnCount));
				}
				typeObjectMethod.AddChild(infoCount);
			}

			return typeObjectMethod;
		}

		/// <summary>
		/// Uses the same four-by-six grouping as ListReference but under a "Source" branch. Its
		/// STUDIO_MONITOR items have identifiers ending in the selection number 1 to 24, and take
		/// the branch label alone as their last argument.
		/// </summary>
		private MenuListNode QuoteNode(string handlerCount, int generatorList)
		{
			MenuListNode typeObjectMethod = ExtractAction("Source");

			for (int typeClass = 0; typeClass < 4; typeClass++)
			{
				int propertyName = typeClass * 6 + 1;
				int contextHeight = propertyName + 5;

				MenuListNode infoCount = ExtractAction("Source: " + propertyName + "-" + contextHeight);
				for (int x = propertyName; x <= contextHeight; x++)
				{
					var columnCount = new SoftKeyFunctionMenuItem("Source: " + x, "StudioMonitorMonitorSourceSelect." + x, AssignerRegularity.STUDIO_MONITOR, generatorList, 0, AssignerFunctionLocation.ASSIGNER_ROTARY, true, handlerCount);
					infoCount.AddChild(new FunctionMenuListNode(columnCount));
				}
				typeObjectMethod.AddChild(infoCount);
			}
			return typeObjectMethod;
		}

		private void NavigateNetwork()
		{
			// Repeats the caller's null check, so calling this on an already built tree leaves it
			// unchanged.
			if (this.networkLookup == null)
			{
				this.networkLookup = ExtractAction("Monitor Functions");

				#region Main Monitor Panel

				// One branch per number returned for MONITOR; an empty sequence leaves no main
				// monitor branches.
				foreach (int infoFrame in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MONITOR))
				{
					string groupArry = "Main Monitor " + infoFrame;

					MenuListNode referenceBranch = ExtractAction(groupArry);

					var lengthFragment = new SoftKeyFunctionMenuItem("Cut", "MonitorSectionMainCutState", AssignerRegularity.MONITOR, infoFrame, 0, AssignerFunctionLocation.ASSIGNER_ROTARY, true, groupArry);
					referenceBranch.AddChild(new FunctionMenuListNode(lengthFragment));

					var outcomeFunction = new SoftKeyFunctionMenuItem("Dim", "MonitorSectionMainDimState", AssignerRegularity.MONITOR, infoFrame, 0, AssignerFunctionLocation.ASSIGNER_ROTARY, true, groupArry);
					referenceBranch.AddChild(new FunctionMenuListNode(outcomeFunction));

					// External inputs 1 and 2 come from the same helper, so both get identical
					// 24-selection layouts.
					referenceBranch.AddChild(this.ListReference(groupArry, infoFrame, 1));
					referenceBranch.AddChild(this.ListReference(groupArry, infoFrame, 2));

					var requestLimit = new SoftKeyFunctionMenuItem("Insert A", "MonitorSectionMainInsertA", AssignerRegularity.MONITOR, infoFrame, 0, AssignerFunctionLocation.ASSIGNER_ROTARY, true,
																   null, null, groupArry + ": InsertA");
					referenceBranch.AddChild(new FunctionMenuListNode(requestLimit));

					var removeSize = new SoftKeyFunctionMenuItem("Insert B", "MonitorSectionMainInsertB", AssignerRegularity.MONITOR, infoFrame, 0, AssignerFunctionLocation.ASSIGNER_ROTARY, true,
																 null, null, groupArry + ": InsertB");
					referenceBranch.AddChild(new FunctionMenuListNode(removeSize));

					var heightQueue = new SoftKeyFunctionMenuItem("Alt Return", "MonitorSectionAltStereoReturn", AssignerRegularity.MONITOR, infoFrame, 0, AssignerFunctionLocation.ASSIGNER_ROTARY, true,
																  null, null, groupArry + ": AltReturn");
					referenceBranch.AddChild(new FunctionMenuListNode(heightQueue));

					var strategyTableSlot = new SoftKeyFunctionMenuItem("Alt Input", "MonitorSectionAltMonitor", AssignerRegularity.MONITOR, infoFrame, 0, AssignerFunctionLocation.ASSIGNER_ROTARY, true,
																		null, null, groupArry + ": AltInput");
					referenceBranch.AddChild(new FunctionMenuListNode(strategyTableSlot));

					// Each monitor branch is attached only after all of its children have been
					// added.
					this.networkLookup.AddChild(referenceBranch);
				}
				#endregion

				#region Studio Monitor Panel

				foreach (int infoFrame in AssignerRegularityHelper.AllRegulars(AssignerRegularity.STUDIO_MONITOR))
				{
					string groupArry = "Studio Monitor " + infoFrame;

					MenuListNode referenceBranch = ExtractAction(groupArry);

					var lengthFragment = new SoftKeyFunctionMenuItem("Cut", "StudioMonitorCutState", AssignerRegularity.STUDIO_MONITOR, infoFrame, 0, AssignerFunctionLocation.ASSIGNER_ROTARY, true, groupArry);
					referenceBranch.AddChild(new FunctionMenuListNode(lengthFragment));

					var outcomeFunction = new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState", AssignerRegularity.STUDIO_MONITOR, infoFrame, 0, AssignerFunctionLocation.ASSIGNER_ROTARY, true, groupArry);
					referenceBranch.AddChild(new FunctionMenuListNode(outcomeFunction));

					var checkFailed = new SoftKeyFunctionMenuItem("Talkback", "StudioMonitorTalkbackState", AssignerRegularity.STUDIO_MONITOR, infoFrame, 0, AssignerFunctionLocation.ASSIGNER_ROTARY, true, groupArry);
					referenceBranch.AddChild(new FunctionMenuListNode(checkFailed));

					var resultCount = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState", AssignerRegularity.STUDIO_MONITOR, infoFrame, 0, AssignerFunctionLocation.ASSIGNER_ROTARY, true, groupArry);
					referenceBranch.AddChild(new FunctionMenuListNode(resultCount));

					// Studio branches get the four state items and one Source branch, but no
					// external, insert or alt items.
					referenceBranch.AddChild(this.QuoteNode(groupArry, infoFrame));

					this.networkLookup.AddChild(referenceBranch);
				}
				#endregion
			}
		}
		#endregion
	}
}

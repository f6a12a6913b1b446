/*
 * Lazily builds and caches a "Monitor Functions" tree for MonitorFunctionsBranch. The tree has one
 * branch per main monitor and one per studio monitor, each numbered by
 * AssignerRegularityHelper.AllRegulars. The getter locks and calls DeleteForm when the cached root
 * is null. DeleteForm adds Cut and Dim items to each main monitor branch, then Ext1 and Ext2
 * selector branches from SplitStub, then insert and alt items. The main monitor equal to the
 * regularity's Min also gets an Ext1 Sum branch from BuildView and an "Ext1 Sum" item. Each studio
 * monitor branch gets Cut, Dim, Talkback and Solo items and a Source branch from ListProcess. The
 * three helpers share the same four-groups-of-six layout, covering positions 1 to 24.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
	/// <summary>
	/// Monitor Section Page.
	/// </summary>
	internal sealed class TeltanexListBookmarkConverter : ContextFactoryBookmarkConverter
	{
		/// <summary>
		/// Holds the cached root. It is null until the first read and is assigned only inside
		/// DeleteForm under the lock.
		/// </summary>
		private MenuListNode parentLog = null;
		private readonly object userDataSet = new object();
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TeltanexListBookmarkConverter"/> class.
		/// </summary>
		public TeltanexListBookmarkConverter() : base() {
		}
		
		/// <summary>
		/// Gets the Monitor Functions Branch.
		/// </summary>
		/// <value>
		/// The Monitor Functions Branch.
		/// </value>
		public MenuListNode MonitorFunctionsBranch {
			get {
				// The lock makes the null test and the build a single step, so only one thread
				// builds the tree and no caller sees a half-built root.
				lock (this.userDataSet)
				{
					if (this.parentLog is null)
					{
						this.DeleteForm();
					}
					
					return this.parentLog;
				}
			}
		}
		
		/// <summary>
		/// Builds one "Ext{n}" branch for a main monitor, where containerDisposed is n. The branch
		/// starts with an "External n" item, followed by four range branches of six items each.
		/// Every item carries the monitor number in its fourth argument and zero in its fifth.
		/// </summary>
		private MenuListNode SplitStub(string parentUri, int cancelAvailable, int containerDisposed)
		{
			MenuListNode gating = PublishAssembly("Ext" + containerDisposed);
			var SyncTimsForm = new SoftKeyFunctionMenuItem("External " + containerDisposed, "MonitorSectionMainMonitorSource.Ext" + containerDisposed, AssignerRegularity.MainMonitor, cancelAvailable, 0, AssignerFunctionLocation.Centre, true, null, null, parentUri + ": Ext" + containerDisposed);
			gating.AddChild(new FunctionMenuListNode(SyncTimsForm));
			
			for (int i = 0; i < 4; ++i)
			{
				// This gives the ranges 1-6, 7-12, 13-18 and 19-24. For example, i = 2 gives a
				// prefix of 13 and an end of 18, so the label is "Ext1: 13-18".
				int prefix = i * 6 + 1;
				int minTimeSegment = prefix + 5;
				
				MenuListNode bonded = PublishAssembly("Ext" + containerDisposed + ": " + prefix + "-" + minTimeSegment);
				
				for (int offsetValue = prefix; offsetValue <= minTimeSegment; ++offsetValue)
				{
					// The position is part of the function name. For n = 1 and k = 13, the name is
					// "MonitorSectionExternal1Select.13" and the last argument is "Main Monitor 1:
					// Ext1-13".
					var additionalPath = new SoftKeyFunctionMenuItem("Ext" + containerDisposed + ": " + offsetValue, "MonitorSectionExternal" + containerDisposed + "Select." + offsetValue, AssignerRegularity.MainMonitor, cancelAvailable, 0, AssignerFunctionLocation.Centre, true, null, null, parentUri + ": Ext" + containerDisposed + "-" + offsetValue);
					bonded.AddChild(new FunctionMenuListNode(additionalPath));
				}
				
				gating.AddChild(bonded);
			}
			
			return gating;
		}

		/// <summary>
		/// Uses the same 1 to 24 layout as SplitStub, under an "Ext{n} Sum" branch. Here every item
		/// shares one function name, and the position is passed as a zero-based fifth argument
		/// instead.
		/// </summary>
		private MenuListNode BuildView(string parentUri, int cancelAvailable, int containerDisposed)
		{
			MenuListNode depth = PublishAssembly("Ext" + containerDisposed + " Sum");
			
			for (int i = 0; i < 4; ++i)
			{
				int cellIndex = i * 6 + 1;
				int height = cellIndex + 5;
				
				MenuListNode factor = PublishAssembly("Sum: " + cellIndex + "-" + height);
				
				for (int ir = cellIndex; ir <= height; ++ir)
				{
					// The fifth argument is ir - 1, so "Sum: 1" passes 0 and "Sum: 24" passes 23.
					var requestSetIndex = new SoftKeyFunctionMenuItem("Sum: " + ir, "MonitorSectionExt" + containerDisposed + "SumSelect", AssignerRegularity.MainMonitor, cancelAvailable, ir - 1, AssignerFunctionLocation.Centre, true, null, null, parentUri + ": Ext" + containerDisposed + " Sum-" + ir);
					factor.AddChild(new FunctionMenuListNode(requestSetIndex));
				}
				
				depth.AddChild(factor);
			}
			
			return depth;
		}
		
		/// <summary>
		/// Builds the studio monitor "Source" branch with the 1 to 24 layout. It uses the
		/// StudioMonitor regularity and the position in the function name. The parentUri is passed
		/// as the eighth argument, and the last argument is null.
		/// </summary>
		private MenuListNode ListProcess(string parentUri, int cancelAvailable)
		{
			MenuListNode lowerMenu = PublishAssembly("Source");
			
			for (int i = 0; i < 4; ++i)
			{
				int other = i * 6 + 1;
				int min = other + 5;
				
				MenuListNode updateProp = PublishAssembly("Source: " + other + "-" + min);
				
				for (int index = other; index <= min; ++index)
				{
					var oldVar = new SoftKeyFunctionMenuItem("Source: " + index, "StudioMonitorMonitorSourceSelect." + index, AssignerRegularity.StudioMonitor, cancelAvailable, 0, AssignerFunctionLocation.Centre, true, parentUri, null, null);
					updateProp.AddChild(new FunctionMenuListNode(oldVar));
				}
				
				lowerMenu.AddChild(updateProp);
			}
			
			return lowerMenu;
		}

		private void DeleteForm()
		{
			// This repeats the getter's null test, so a second call after the build adds nothing
			// and leaves the existing tree unchanged.
			if (this.parentLog is null)
			{
				this.parentLog = PublishAssembly("Monitor Functions");

				// The foreach gives each main monitor a branch labelled "Main Monitor {n}". That
				// same string is the parentUri used by every item below it.
				foreach (int availableSum in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MainMonitor))
				{
					string parentUri = "Main Monitor " + availableSum;
					
					MenuListNode outputLog = PublishAssembly(parentUri);
					
					var ofInt = new SoftKeyFunctionMenuItem("Cut", "MonitorSectionMainCutState", AssignerRegularity.MainMonitor, availableSum, 0, AssignerFunctionLocation.Centre, true, parentUri, null, null);
					outputLog.AddChild(new FunctionMenuListNode(ofInt));
					
					var breaker = new SoftKeyFunctionMenuItem("Dim", "MonitorSectionMainDimState", AssignerRegularity.MainMonitor, availableSum, 0, AssignerFunctionLocation.Centre, true, parentUri, null, null);
					outputLog.AddChild(new FunctionMenuListNode(breaker));
					
					outputLog.AddChild(SplitStub(parentUri, availableSum, 1));
					outputLog.AddChild(SplitStub(parentUri, availableSum, 2));
					
					// Only the monitor whose number equals Min(MainMonitor) gets the Ext1 Sum
					// branch. If no number from AllRegulars matches Min, no monitor gets the
					// branch.
					if (availableSum == AssignerRegularityHelper.Min(AssignerRegularity.MainMonitor))
					{
						outputLog.AddChild(BuildView(parentUri, availableSum, 1));
					}

					// Insert A, Insert B, Alt Return and Alt Input pass null in the eighth
					// argument. Their last argument is a string built from parentUri, such as
					// "Main Monitor 1: InsertA".
					var itemFromSameSlab = new SoftKeyFunctionMenuItem("Insert A", "MonitorSectionMainInsertA", AssignerRegularity.MainMonitor, availableSum, 0, AssignerFunctionLocation.Centre, true, null, null, parentUri + ": InsertA");
					outputLog.AddChild(new FunctionMenuListNode(itemFromSameSlab));
					
					var cidMiss = new SoftKeyFunctionMenuItem("Insert B", "MonitorSectionMainInsertB", AssignerRegularity.MainMonitor, availableSum, 0, AssignerFunctionLocation.Centre, true, null, null, parentUri + ": InsertB");
					outputLog.AddChild(new FunctionMenuListNode(cidMiss));
					
					var noformat = new SoftKeyFunctionMenuItem("Alt Return", "MonitorSectionAltStereoReturn", AssignerRegularity.MainMonitor, availableSum, 0, AssignerFunctionLocation.Centre, true, null, null, parentUri + ": AltReturn");
					outputLog.AddChild(new FunctionMenuListNode(noformat));
					
					var threat = new SoftKeyFunctionMenuItem("Alt Input", "MonitorSectionAltMonitor", AssignerRegularity.MainMonitor, availableSum, 0, AssignerFunctionLocation.Centre, true, null, null, parentUri + ": AltInput");
					outputLog.AddChild(new FunctionMenuListNode(threat));
					
					if (availableSum == AssignerRegularityHelper.Min(AssignerRegularity.MainMonitor))
					{
						// This item passes 1 in the fifth argument, unlike the other main monitor
						// items, which pass 0.
						var effortOccurrence = new SoftKeyFunctionMenuItem("Ext1 Sum", "MonitorSectionExternalSumEnable", AssignerRegularity.MainMonitor, availableSum, 1, AssignerFunctionLocation.Centre, true, null, null, parentUri + ": Ext1Sum");
						outputLog.AddChild(new FunctionMenuListNode(effortOccurrence));
					}
					
					this.parentLog.AddChild(outputLog);
				}
				
				// Studio monitor branches are added after all main monitor branches, so they
				// follow them in the root.
				foreach (int requestedStateZigzag in AssignerRegularityHelper.AllRegulars(AssignerRegularity.StudioMonitor))
				{
					string parentUri = "Studio Monitor " + requestedStateZigzag;
					
					MenuListNode outputLog = PublishAssembly(parentUri);
					
					var recorderCut = new SoftKeyFunctionMenuItem("Cut", "StudioMonitorCutState", AssignerRegularity.StudioMonitor, requestedStateZigzag, 0, AssignerFunctionLocation.Centre, true, parentUri, null, null);
					outputLog.AddChild(new FunctionMenuListNode(recorderCut));
					
					var itemAlreadyHave = new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState", AssignerRegularity.StudioMonitor, requestedStateZigzag, 0, AssignerFunctionLocation.Centre, true, parentUri, null, null);
					outputLog.AddChild(new FunctionMenuListNode(itemAlreadyHave));
					
					var fieldMax = new SoftKeyFunctionMenuItem("Talkback", "StudioMonitorTalkbackState", AssignerRegularity.StudioMonitor, requestedStateZigzag, 0, AssignerFunctionLocation.Centre, true, parentUri, null, null);
					outputLog.AddChild(new FunctionMenuListNode(fieldMax));
					
					var confirmDelete = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState", AssignerRegularity.StudioMonitor, requestedStateZigzag, 0, AssignerFunctionLocation.Centre, true, parentUri, null, null);
					outputLog.AddChild(new FunctionMenuListNode(confirmDelete));

					outputLog.AddChild(ListProcess(parentUri, requestedStateZigzag));
					
					this.parentLog.AddChild(outputLog);
				}
			}
		}
	}
}

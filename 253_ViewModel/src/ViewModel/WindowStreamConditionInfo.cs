/*
 * Lazily builds and caches the monitor functions menu tree. The root holds one branch per main
 * monitor index, followed by one branch per studio monitor index, both taken from
 * AssignerRegularityHelper.AllRegulars. Each main monitor branch holds Cut, Dim, two external
 * meter sub-branches built by BuildExternalMeterBranch, Insert A, Insert B, Alt Return and Alt
 * Input. Each studio branch holds Cut, Dim, Talkback, Solo and a source sub-branch from
 * BuildStudioMonitorSourceBranch. Every item passes the monitor index as its fourth argument, so
 * items sharing a key are told apart by monitor.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.AssignerDestinations;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Utils;
using PRIRORA.UIFramework;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.NetworkDatabase;

namespace ViewModel
{
    /// <summary>
    /// Contains menu structure data definitions for the monitor functions.
    /// </summary>
    internal sealed class WindowStreamConditionInfo : SelectionEventArgsConditionInfo
    {
        /// <summary>
        /// Cached root; it stays null until the first read of MonitorFunctionsBranch and is reused
        /// afterwards.
        /// </summary>
        private MenuListNode menuBranchRoot;
        /// <summary>
        /// Lock object that keeps the null check and the build together, so concurrent first reads
        /// produce one tree.
        /// </summary>
        private readonly Object _syncLockRegisterConfig = new Object();

        #region Constructors

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public WindowStreamConditionInfo()
            : base()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the Root Node of a Specific Units Default Branch.
        /// </summary>
        public MenuListNode MonitorFunctionsBranch
        {
            // Builds on the first read only, and returns the same root object on every read.
            get
            {
                // Holding the lock across check, build and return means a second caller waits for
                // the finished tree.
                lock (_syncLockRegisterConfig)
                {
                    // RegisterConfig checks for null again itself, so the tree is built at most
                    // once even if it is reached twice.
                    if (menuBranchRoot == null)
                        RegisterConfig();
                    // Returns the shared cached tree, so changes made through it are visible to
                    // every later caller.
                    return menuBranchRoot;
                }
            }
        }

        #endregion Properties

        #region Operations

        /// <summary>
        /// Builds one external meter sub-branch. It has a leaf that selects that external input,
        /// followed by four banks of six numbered choices, 24 choices in all.
        /// </summary>
        private MenuListNode BuildExternalMeterBranch(string monitorName, int monitorIndex, int externalIndex)
		{
            // Node named Ext1 or Ext2, since RegisterConfig calls this with externalIndex 1 and
            // then 2.
            MenuListNode extMeterMaster = UnregisterRegistry("Ext" + externalIndex);
			// Added before the banks, so it is listed first. Unlike Cut and Dim, it passes null in
			// the eighth argument and a composite in the last, for example Main Monitor 1: Ext1.
			SoftKeyFunctionMenuItem softKeyExtMeter = new SoftKeyFunctionMenuItem("External " + externalIndex, "MonitorSectionMainMonitorSource.Ext" + externalIndex, PRIRORA.NetworkTypes.AssignerRegularity.CoreRegular | PRIRORA.NetworkTypes.AssignerRegularity.MonitorRegular, monitorIndex, 0, AssignerFunctionLocation.Monitor, true, null, null, monitorName + ": Ext" + externalIndex);
			extMeterMaster.AddChild(new FunctionMenuListNode(softKeyExtMeter));
			for (int bankIndex = 0; bankIndex < 4; bankIndex++)
			{
				// bankIndex 0 to 3 gives bank minimums of 1, 7, 13 and 19. Adding 5 gives maximums
				// of 6, 12, 18 and 24, so the banks cover 1 to 24 with no gaps or overlaps.
				int bankMinIndex = bankIndex * 6 + 1;
				int bankMaxIndex = bankMinIndex + 5;
				// The bank label carries the range; for example, bankIndex 1 with externalIndex 2
				// gives Ext2: 7-12.
				MenuListNode extMeterBank = UnregisterRegistry("Ext" + externalIndex + ": " + bankMinIndex + "-" + bankMaxIndex);
				for (int extMeterIndex = bankMinIndex; extMeterIndex <= bankMaxIndex; extMeterIndex++)
				{
					// For choice 9 on Ext2 of Main Monitor 1, the key is
					// MonitorSectionExternal2Select.9 and the last argument is Main Monitor 1:
					// Ext2-9.
					SoftKeyFunctionMenuItem softKeyExtMeterChoice = new SoftKeyFunctionMenuItem("Ext" + externalIndex + ": " + extMeterIndex, "MonitorSectionExternal" + externalIndex + "Select." + extMeterIndex, PRIRORA.NetworkTypes.AssignerRegularity.CoreRegular | PRIRORA.NetworkTypes.AssignerRegularity.MonitorRegular, monitorIndex, 0, AssignerFunctionLocation.Monitor, true, null, null, monitorName + ": Ext" + externalIndex + "-" + extMeterIndex);
					extMeterBank.AddChild(new FunctionMenuListNode(softKeyExtMeterChoice));
				}
				// Each bank is appended after it is filled, so the banks follow the selector leaf
				// in ascending order.
				extMeterMaster.AddChild(extMeterBank);
			}
			// The returned node has five children: the selector leaf and four banks.
			return extMeterMaster;
		}

		/// <summary>
		/// Uses the same four-by-six banking as the external meter branch, but with no leading
		/// leaf. It uses keys StudioMonitorMonitorSourceSelect.1 to .24 under StudioMonitorRegular
		/// alone.
		/// </summary>
		private MenuListNode BuildStudioMonitorSourceBranch(string monitorName, int monitorIndex)
		{
			MenuListNode sourceMaster = UnregisterRegistry("Source");
			for (int bankIndex = 0; bankIndex < 4; bankIndex++)
			{
				int bankMinIndex = bankIndex * 6 + 1;
				int bankMaxIndex = bankMinIndex + 5;
				// Bank labels run from Source: 1-6 to Source: 19-24.
				MenuListNode sourceBank = UnregisterRegistry("Source: " + bankMinIndex + "-" + bankMaxIndex);
				for (int sourceIndex = bankMinIndex; sourceIndex <= bankMaxIndex; sourceIndex++)
				{
					// Unlike the external meter choices, this passes monitorName in the eighth
					// argument and leaves the last argument null.
					SoftKeyFunctionMenuItem softKeySourceChoice = new SoftKeyFunctionMenuItem("Source: " + sourceIndex, "StudioMonitorMonitorSourceSelect." + sourceIndex, PRIRORA.NetworkTypes.AssignerRegularity.StudioMonitorRegular, monitorIndex, 0, AssignerFunctionLocation.Monitor, true, monitorName, null, null);
					sourceBank.AddChild(new FunctionMenuListNode(softKeySourceChoice));
				}
				sourceMaster.AddChild(sourceBank);
			}
			// Returns exactly four bank nodes holding 24 source choices in total.
			return sourceMaster;
		}

		/// <summary>
		/// Registers a Specific Units Default Branch.
		/// </summary>
		private void RegisterConfig()
		{
			// The build runs only while the root is null, so a repeated call leaves the existing
			// tree untouched.
			if (menuBranchRoot == null)
			{
				menuBranchRoot = UnregisterRegistry("Monitor Functions");	// Branch Root
				{
					// Adds one branch per index yielded for MonitorRegular; if none are yielded,
					// the root gets no main monitor branches.
					foreach (int monitorIndex in AssignerRegularityHelper.AllRegulars(PRIRORA.NetworkTypes.AssignerRegularity.MonitorRegular))
					{
						// For example, index 2 gives Main Monitor 2, used both as the branch label
						// and as text passed to its items.
						string monitorName = "Main Monitor " + monitorIndex;
						MenuListNode interfaceMaster = UnregisterRegistry(monitorName); // Main N Monitor Master
						{
							// Monitor N Cut
							SoftKeyFunctionMenuItem softKeyMonitorNCut = new SoftKeyFunctionMenuItem("Cut", "MonitorSectionMainCutState", PRIRORA.NetworkTypes.AssignerRegularity.CoreRegular | PRIRORA.NetworkTypes.AssignerRegularity.MonitorRegular, monitorIndex, 0, AssignerFunctionLocation.Monitor, true, monitorName, null, null);
							// Cut and Dim combine the CoreRegular and MonitorRegular flags and
							// pass monitorName in the eighth argument.
							interfaceMaster.AddChild(new FunctionMenuListNode(softKeyMonitorNCut));
							// Monitor N Dim
							SoftKeyFunctionMenuItem softKeyMonitorNDim = new SoftKeyFunctionMenuItem("Dim", "MonitorSectionMainDimState", PRIRORA.NetworkTypes.AssignerRegularity.CoreRegular | PRIRORA.NetworkTypes.AssignerRegularity.MonitorRegular, monitorIndex, 0, AssignerFunctionLocation.Monitor, true, monitorName, null, null);
							interfaceMaster.AddChild(new FunctionMenuListNode(softKeyMonitorNDim));
							// External N Metering Source
							interfaceMaster.AddChild(BuildExternalMeterBranch(monitorName, monitorIndex, 1));
							// External N Alternate Metering Source
							interfaceMaster.AddChild(BuildExternalMeterBranch(monitorName, monitorIndex, 2));
							// Insert A
							SoftKeyFunctionMenuItem softKeyInsertA = new SoftKeyFunctionMenuItem("Insert A", "MonitorSectionMainInsertA", PRIRORA.NetworkTypes.AssignerRegularity.CoreRegular | PRIRORA.NetworkTypes.AssignerRegularity.MonitorRegular, monitorIndex, 0, AssignerFunctionLocation.Monitor, true, null, null, monitorName + ": InsertA");
							// Insert, Alt Return and Alt Input instead pass null there and use a
							// composite last argument, for example Main Monitor 2: InsertA.
							interfaceMaster.AddChild(new FunctionMenuListNode(softKeyInsertA));
							// Insert B
							SoftKeyFunctionMenuItem softKeyInsertB = new SoftKeyFunctionMenuItem("Insert B", "MonitorSectionMainInsertB", PRIRORA.NetworkTypes.AssignerRegularity.CoreRegular | PRIRORA.NetworkTypes.AssignerRegularity.MonitorRegular, monitorIndex, 0, AssignerFunctionLocation.Monitor, true, null, null, monitorName + ": InsertB");
							interfaceMaster.AddChild(new FunctionMenuListNode(softKeyInsertB));
							// Alt Return
							SoftKeyFunctionMenuItem softKeyAltReturn = new SoftKeyFunctionMenuItem("Alt Return", "MonitorSectionAltStereoReturn", PRIRORA.NetworkTypes.AssignerRegularity.CoreRegular | PRIRORA.NetworkTypes.AssignerRegularity.MonitorRegular, monitorIndex, 0, AssignerFunctionLocation.Monitor, true, null, null, monitorName + ": AltReturn");
							interfaceMaster.AddChild(new FunctionMenuListNode(softKeyAltReturn));
							// Alt Input
							SoftKeyFunctionMenuItem softKeyAltInput = new SoftKeyFunctionMenuItem("Alt Input", "MonitorSectionAltMonitor", PRIRORA.NetworkTypes.AssignerRegularity.CoreRegular | PRIRORA.NetworkTypes.AssignerRegularity.MonitorRegular, monitorIndex, 0, AssignerFunctionLocation.Monitor, true, null, null, monitorName + ": AltInput");
							interfaceMaster.AddChild(new FunctionMenuListNode(softKeyAltInput));
							// Add a Branch
							menuBranchRoot.AddChild(interfaceMaster);
						}
					}
					// Runs after the main monitor loop, so all studio monitor branches follow all
					// main monitor branches under the root.
					foreach (int monitorIndex in AssignerRegularityHelper.AllRegulars(PRIRORA.NetworkTypes.AssignerRegularity.StudioMonitorRegular))
					{
						string monitorName = "Studio Monitor " + monitorIndex;
						MenuListNode interfaceMaster = UnregisterRegistry(monitorName); // Studio Monitor N Master
						{
							// Monitor N Cut
							SoftKeyFunctionMenuItem softKeyMonitorNCut = new SoftKeyFunctionMenuItem("Cut", "StudioMonitorCutState", PRIRORA.NetworkTypes.AssignerRegularity.StudioMonitorRegular, monitorIndex, 0, AssignerFunctionLocation.Monitor, true, monitorName, null, null);
							// Studio items use StudioMonitorRegular alone, without CoreRegular,
							// and use StudioMonitor-prefixed keys.
							interfaceMaster.AddChild(new FunctionMenuListNode(softKeyMonitorNCut));
							// Monitor N Dim
							SoftKeyFunctionMenuItem softKeyMonitorNDim = new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState", PRIRORA.NetworkTypes.AssignerRegularity.StudioMonitorRegular, monitorIndex, 0, AssignerFunctionLocation.Monitor, true, monitorName, null, null);
							interfaceMaster.AddChild(new FunctionMenuListNode(softKeyMonitorNDim));
							// Talkback
							SoftKeyFunctionMenuItem softKeyMonitorNTalkback = new SoftKeyFunctionMenuItem("Talkback", "StudioMonitorTalkbackState", PRIRORA.NetworkTypes.AssignerRegularity.StudioMonitorRegular, monitorIndex, 0, AssignerFunctionLocation.Monitor, true, monitorName, null, null);
							interfaceMaster.AddChild(new FunctionMenuListNode(softKeyMonitorNTalkback));
							// Solo
							SoftKeyFunctionMenuItem softKeyMonitorNSolo = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState", PRIRORA.NetworkTypes.AssignerRegularity.StudioMonitorRegular, monitorIndex, 0, AssignerFunctionLocation.Monitor, true, monitorName, null, null);
							interfaceMaster.AddChild(new FunctionMenuListNode(softKeyMonitorNSolo));
							// Monitor Source
							interfaceMaster.AddChild(BuildStudioMonitorSourceBranch(monitorName, monitorIndex));
							// Add a Branch
							menuBranchRoot.AddChild(interfaceMaster);
						}
					}
				}
			}
		}

		#endregion Operations
	}
}

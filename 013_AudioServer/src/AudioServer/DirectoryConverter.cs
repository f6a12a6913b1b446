/*
 * Holds one 12-entry array of numbers for each InputMonitor regular and one 2-entry array for each
 * MixMonitor regular, plus one all-SILENCE default of each size. OpenCondition picks an AFL array
 * and ResolveOutline picks a PFL array by solo source. Change notifications, subscribed in
 * ReduceOptions, rebuild the affected array through BuildMethod. A rebuild then raises
 * currentTimer for the 12-entry side or pathAvailable for the 2-entry side. The lists are filled
 * before subscribing, so a handler never indexes an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class DirectoryConverter
    {
        /// <summary>
        /// Indexed by InputMonitor regular minus the range minimum. The handlers replace entries
        /// wholesale, so an array returned earlier keeps its old contents.
        /// </summary>
        private readonly List<int[]> lockCache = new List<int[]>();
        /// <summary>
        /// Same layout for MixMonitor regulars, holding 2-entry arrays.
        /// </summary>
        private readonly List<int[]> lastLog = new List<int[]>();
        /// <summary>
        /// Fallback for the Main and unrecognised AFL sources; this class fills it with SILENCE
        /// once and does not rebuild it.
        /// </summary>
        private readonly int[] userDataMap = new int[12];
        /// <summary>
        /// 2-entry PFL counterpart of userDataMap.
        /// </summary>
        private readonly int[] parentPath = new int[2];


        public DirectoryConverter()
        {
            for (int index = 0; index < userDataMap.Length; ++index)
                userDataMap[index] = FixedRoutes.SILENCE;
            for (int index = 0; index < parentPath.Length; ++index)
                parentPath[index] = FixedRoutes.SILENCE;

            foreach (int num in AssignerRegularityHelper.AllRegulars(AssignerRegularity.InputMonitor))
                lockCache.Add(BuildMethod(AssignerRegularity.InputMonitor, num, 12));
            foreach (int num in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MixMonitor))
                lastLog.Add(BuildMethod(AssignerRegularity.MixMonitor, num, 2));
            ReduceOptions();
        }

        /// <summary>
        /// Main1 and Main2 map to list entries 0 and 1, the first two InputMonitor regulars in
        /// AllRegulars order; any other value falls back to the silent default.
        /// </summary>
        public int[] OpenCondition(AudioProcessingAssignerArgs.MonitorSectionAFLSource lockCache)
        {
            switch (lockCache)
            {
                case AudioProcessingAssignerArgs.MonitorSectionAFLSource.Main:
                    return userDataMap;
                case AudioProcessingAssignerArgs.MonitorSectionAFLSource.Main1:
                    return this.lockCache[0];
                case AudioProcessingAssignerArgs.MonitorSectionAFLSource.Main2:
                    return this.lockCache[1];
                default:
                    return userDataMap;
            }
        }

        /// <summary>
        /// PFL mirror of OpenCondition, using the MixMonitor arrays and the 2-entry default.
        /// </summary>
        public int[] ResolveOutline(AudioProcessingAssignerArgs.MonitorSectionPFLSource lockCache)
        {
            switch (lockCache)
            {
                case AudioProcessingAssignerArgs.MonitorSectionPFLSource.Main:
                    return parentPath;
                case AudioProcessingAssignerArgs.MonitorSectionPFLSource.Main1:
                    return lastLog[0];
                case AudioProcessingAssignerArgs.MonitorSectionPFLSource.Main2:
                    return lastLog[1];
                default:
                    return parentPath;
            }
        }

        /// <summary>
        /// Reads the DeployLine entries for the given regularity and regular and resolves each of
        /// the first userDataMap entries through RegisterNetwork. A failed resolve or a missing
        /// entry yields SILENCE. For example, with 3 entries and a size of 12, slots 3 to 11 are
        /// SILENCE.
        /// </summary>
        private static int[] BuildMethod(AssignerRegularity lockCache, int lastLog, int userDataMap)
        {
            List<DatabaseLayout> list = StubService.DisconnectPackage.ChangeVector(lockCache, lastLog).DeployLine.ToList();
            int[] numArray = new int[userDataMap];
            for (int index = 0; index < userDataMap; ++index)
            {
                if (index < list.Count)
                {
                    bool flag = list[index].ResolveNode().RegisterNetwork(out int num, 0);
                    numArray[index] = flag ? num : FixedRoutes.SILENCE;
                }
                else
                    numArray[index] = FixedRoutes.SILENCE;
            }

            return numArray;
        }

        private void EditTextFile(PathFormatter lockCache)
        {
            PriroraAssert.Assert(lockCache != null);
            // The list position is the regular's offset from the regularity minimum, so a regular
            // one above the minimum replaces entry 1.
            this.lockCache[lockCache.FreeCommand.Regular - (int) AssignerRegularityHelper.Min(AssignerRegularity.InputMonitor)] = BuildMethod(AssignerRegularity.InputMonitor, lockCache.FreeCommand.Regular, 12);
            DisconnectPackage();
        }

        private void DetachDirectory(PathFormatter lockCache)
        {
            PriroraAssert.Assert(lockCache != null);
            this.lastLog[lockCache.FreeCommand.Regular - (int) AssignerRegularityHelper.Min(AssignerRegularity.MixMonitor)] = BuildMethod(AssignerRegularity.MixMonitor, lockCache.FreeCommand.Regular, 2);
            CopyControl();
        }

        /// <summary>
        /// Handler for InputMonitorOutput changes. Unlike EditTextFile, it takes the regularity
        /// from the sender's PathFormatter and rebuilds that 12-entry array. A VectorAttribute
        /// without a PathFormatter is ignored without an assert, while any other sender type
        /// asserts.
        /// </summary>
        protected void SaveAssembly(DatabaseLayout lockCache)
        {
            PriroraAssert.Assert(lockCache != null);
            if (lockCache is VectorAttribute vectorAttribute)
            {
                PathFormatter processPane = vectorAttribute.ProcessPane();
                if (processPane != null)
                {
                    AssignerRegularity enableView = processPane.EnableView;
                    int removeOutline = processPane.RemoveOutline;
                    this.lockCache[removeOutline - (int)AssignerRegularityHelper.Min(enableView)] = BuildMethod(enableView, removeOutline, 12);
                    DisconnectPackage();
                    return;
                }
            }
            else
                PriroraAssert.Assert(false, "MonitorSectionSoloSourceSlots.AflOutputDspSlotChanged called with unexpected sender: " + (object)lockCache);
        }

        /// <summary>
        /// Same as SaveAssembly for MixMonitorOutput senders; it rebuilds a 2-entry array and
        /// raises pathAvailable.
        /// </summary>
        protected void CloseAssistant(DatabaseLayout lockCache)
        {
            PriroraAssert.Assert(lockCache != null);
            if (lockCache is VectorAttribute vectorAttribute)
            {
                PathFormatter processPane = vectorAttribute.ProcessPane();
                if (processPane != null)
                {
                    AssignerRegularity enableView = processPane.EnableView;
                    int removeOutline = processPane.RemoveOutline;
                    this.lastLog[removeOutline - (int)AssignerRegularityHelper.Min(enableView)] = BuildMethod(enableView, removeOutline, 2);
                    CopyControl();
                    return;
                }
            }
            else
                PriroraAssert.Assert(false, "MonitorSectionSoloSourceSlots.PflOutputDspSlotChanged called with unexpected sender: " + (object)lockCache);
        }


        /// <summary>
        /// Subscribes one handler per regular: vector changes for InputMonitor and MixMonitor, and
        /// output-project changes for InputMonitorOutput and MixMonitorOutput. Nothing in this
        /// class unsubscribes, so those sources keep referencing the converter.
        /// </summary>
        private void ReduceOptions()
        {

            foreach (int num in AssignerRegularityHelper.AllRegulars(AssignerRegularity.InputMonitor))
                StubService.DisconnectPackage.ChangeVector(AssignerRegularity.InputMonitor, num).windowInstance += new System.Action<PathFormatter>(this.EditTextFile);
            foreach (int num in AssignerRegularityHelper.AllRegulars(AssignerRegularity.InputMonitorOutput))
                StubService.DisconnectPackage.UncheckProject(AssignerRegularity.InputMonitorOutput, num).pathHandle += new DatabaseLayout.ImageSet(this.SaveAssembly);
            foreach (int ender in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MixMonitor))
                StubService.DisconnectPackage.ChangeVector(AssignerRegularity.MixMonitor, ender).windowInstance += new System.Action<PathFormatter>(this.DetachDirectory);
            foreach (int num in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MixMonitorOutput))
                StubService.DisconnectPackage.UncheckProject(AssignerRegularity.MixMonitorOutput, num).pathHandle += new DatabaseLayout.ImageSet(this.CloseAssistant);
    }

    /// <summary>
    /// Raised after any 12-entry array is rebuilt; calling OpenCondition again returns the new
    /// array.
    /// </summary>
    public event System.EventHandler currentTimer;

    public void SelectAddin() {
      System.EventHandler eventHandler = this.currentTimer;
      if (eventHandler == null)
        return;
      eventHandler((object) this, System.EventArgs.Empty);
    }

    private void DisconnectPackage() {
      this.SelectAddin();
    }

    /// <summary>
    /// Raised after any 2-entry array is rebuilt; calling ResolveOutline again returns the new
    /// array.
    /// </summary>
    public event System.EventHandler pathAvailable;

    public void RemovePlugin() {
      System.EventHandler eventHandler = this.pathAvailable;
      if (eventHandler == null)
        return;
      eventHandler((object) this, System.EventArgs.Empty);
    }

    private void CopyControl() {
      this.RemovePlugin();
    }
  }
}

/*
 * Builds a fixed list of effects rack settings, one for each DspFx regular, all sharing a single
 * ServerAttribute, and exposes that list read-only. Two lookups turn either a rack and element
 * pair or a single MasterFx value into an EffectsRackSlot, and both return null when any
 * coordinate is out of range. The constructor also registers an "FXRack" command level with the
 * interpreter singleton. Its handlers read integer arguments in a fixed order, check them against
 * the same ranges, and then print slot contents, effect types, formats or block usage to the
 * console, or change a slot. Types and Formats print the numbers that Set and Block expect as
 * arguments.
 */
using System.Collections.Generic;

using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.EffectsRackLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;

namespace AudioServer
{
    /// <summary>
    /// Singleton used to manage effects rack settings.
    /// </summary>
    class FileConverter : Singleton<FileConverter>
    {
        /// <summary>
        /// The first value available for RackID
        /// </summary>
        public static readonly int childSyncObject = AssignerRegularityHelper.Min(AssignerRegularity.MasterFx);

        /// <summary>
        /// The last value available for RackID
        /// </summary>
        public static readonly int lastContainer = AssignerRegularityHelper.Max(AssignerRegularity.MasterFx);

        /// <summary>
        /// The first value available for RackElement
        /// </summary>
        public static readonly int containerID = AssignerRegularityHelper.Min(AssignerRegularity.DspFx);

        /// <summary>
        /// The last value available for RackElement
        /// </summary>
        public static readonly int messageCollection = AssignerRegularityHelper.Max(AssignerRegularity.DspFx);

        /// <summary>
        /// Constructor - Populates <see cref="ReduceIcon"/>.
        /// </summary>
        public FileConverter()
        {
            // Created before the loop because every DockingPaneSettings below receives it, so all
            // racks share this one instance; AttachBuilder later queries the same object.
            childWrapper = new ServerAttribute(this);

            // Populate the effects rack
            for (int i = containerID; i <= messageCollection; i++)
            {
                // Racks are added in ascending order starting at containerID, which is what lets
                // SplitToolbar find a rack at list index rack minus containerID.
                DockingPaneSettings rackSetting = new DockingPaneSettings(childWrapper, AssignerRegularity.DspFx, i);                
                childLine.Add(rackSetting);
            }

            // Commands are registered only after the loop has finished, so by the time any handler
            // can run the rack list is complete.
            FormatDatabase();
        }

        private void DeleteAspect()
        {
        }

        /// <summary>
        /// Gets the Effects Rack.
        /// </summary>
        /// <returns>The effects rack.</returns>
        public IReadOnlyList<DockingPaneSettings> ReduceIcon
        {
            // The backing list itself is handed out through the read-only interface, so callers
            // see later changes but cannot add or remove racks and upset the index mapping.
            get { return childLine; }
        }

        /// <summary>
        /// Method to retrieve a rack slot given the coordinates.
        /// </summary>
        /// <param name="activeSession">The rack.</param>
        /// <param name="parentLock">The rack element.</param>
        /// <returns>The rack slot.</returns>
        public EffectsRackSlot SplitToolbar(int activeSession, int parentLock)
        {
            // Stays null unless both the rack and the element pass their range checks.
            EffectsRackSlot rackSlot = null;

            // Check for valid rack
            if (activeSession >= containerID && activeSession <= messageCollection)
            {
                // The offset turns a rack number into a list position; for example, if containerID
                // were 5, rack 7 would read childLine[2].
                DockingPaneSettings docking = childLine[activeSession - containerID];
                // The element range is the same for every rack and comes from constants on
                // DockingPaneSettings, not from the particular rack.
                if (parentLock >= DockingPaneSettings.ConnectNode && parentLock <= DockingPaneSettings.ChangeCommand)
                {
                    // Valid rack and element
                    rackSlot = docking.ProcessDrive(parentLock);
                }
            }

            return rackSlot;
        }

        /// <summary>
        /// Method to retrieve a rack slot given the coordinates.
        /// </summary>
        /// <param name="activeSession">The rack and rack element.</param>
        /// <returns>The rack slot.</returns>
        public EffectsRackSlot SplitToolbar(int activeSession)
        {
            // Stays null when the value lies outside the MasterFx range.
            EffectsRackSlot rackSlot = null;

            // Check for valid rack
            if (activeSession >= childSyncObject && activeSession <= lastContainer)
            {
                int rackNum, rackElement;

                // Splits one combined MasterFx value into its rack number and rack element number.
                EffectsRackMap.GetRackAndRackElement(activeSession, out rackNum, out rackElement);
                // The two-argument overload checks both coordinates again, so a split that yields
                // out-of-range numbers still gives null rather than an exception.
                rackSlot = SplitToolbar(rackNum, rackElement);
            }

            return rackSlot;
        }

        #region Commands

        /// <summary>
        /// Setup commands to manage Effects Racks.
        /// </summary>
        private void FormatDatabase()
        {
            // All five commands below hang off this level, and the level is handed to the
            // interpreter only once it is fully built.
            CmdLevel level = new CmdLevel("FXRack", "Commands to manage Effects Rack");

            // Types command
            level.AddCmd(new Cmd("Types", "Shows all effects processing types which can be used in other commands",
                                   RemoveServer));

            // Formats command
            level.AddCmd(new Cmd("Formats", "Shows all formats which can be used in other commands", BatchBuildXmlFile));

            // SHow command
            level.AddCmd(new Cmd("SHow", "<rack> <element> Shows what's currently in specified rack slot", ShowServer));

            // Set command
            level.AddCmd(new Cmd("Set","<rack> <element> <type> <num blocks> <num legs per block> (optionally <formatIndex>) Sets what's currently in specified rack slot", InsertAction));

            // Block command
            level.AddCmd(new Cmd("Block", "<type> Shows processing block information for given effect type", AttachBuilder));

            // Add to command interpreter
            Singleton<Interp>.Instance.AddCmd(level);
        }

        /// <summary>
        /// Report effect types and numeric values to allow them to be specified in commands.
        /// </summary>
        private void RemoveServer()
        {
            // Each enum member is printed as its integer followed by its name; the integer is what
            // Set and Block accept as the type argument.
            foreach (EffectsRackType type in Enum.GetValues(typeof(EffectsRackType)))
            {
                Console.WriteLine("{0}: {1}", (int)type, type);
            }
        }

        /// <summary>
        /// Report formats and indices to allow them to be specified in commands.
        /// </summary>
        private void BatchBuildXmlFile()
        {
            List<Format> formats = Format.GetAllFormats();
            // A null or empty format list falls through to the "no formats" message.
            if (formats != null && formats.Count > 0)
            {
                for (int i = 0; i < formats.Count; i++)
                {
                    FormatId fid = formats[i].GetFormatId();
                    // The printed index i is the formatIndex that Set accepts, so it only stays
                    // meaningful while GetAllFormats returns formats in the same order.
                    Console.WriteLine("{0}: {1} ({2} components)", i, fid.Name, fid.NumComponents);
                }
            }
            else
            {
                Console.WriteLine("There are no Formats.");
            }
        }

        /// <summary>
        /// Shared by every rack created in the constructor and queried directly by the Block
        /// command.
        /// </summary>
        private readonly ServerAttribute childWrapper;

        /// <summary>
        /// Holds one entry per DspFx regular in ascending order; SplitToolbar relies on that order
        /// for its index arithmetic.
        /// </summary>
        private readonly List<DockingPaneSettings> childLine = new List<DockingPaneSettings>();

        /// <summary>
        /// Show what's currently in a given rack and element.
        /// </summary>
        private void ShowServer()
        {
            int rackNum;
            // Arguments are read in the order rack, then element, matching the help text given for
            // SHow.
            Singleton<Interp>.Instance.GetInt(out rackNum);
            int rackElementNum;
            Singleton<Interp>.Instance.GetInt(out rackElementNum);

            if (rackNum < containerID || rackNum > messageCollection)
            {
                Console.WriteLine("Rack must be between {0} and {1}", containerID, messageCollection);
                return;
            }

            if (rackElementNum < DockingPaneSettings.ConnectNode || rackElementNum > DockingPaneSettings.ChangeCommand)
            {
                Console.WriteLine("Element must be between {0} and {1}", DockingPaneSettings.ConnectNode, DockingPaneSettings.ChangeCommand);
                return;
            }

            // Both coordinates were checked above, so this lookup does not fall into
            // SplitToolbar's out-of-range null case.
            EffectsRackSlot rackElement = SplitToolbar(rackNum, rackElementNum);

            EffectsRackType rackType;
            int numBlocks, numLegs;

            // The slot's type, block count and leg count are fetched before the None check, so an
            // unused slot is still queried.
            rackElement.CloneMemory(out rackType, out numBlocks, out numLegs);

            AssignerRegularity firstElectrode, terminalRegular;
            int distributionChange;
            List<int> suspendSolution;

            // Fills in the master block and the list of slave blocks printed below; like the call
            // above, this runs before the unused-slot check.
            rackElement.ExtractIcon(out firstElectrode, out distributionChange, out terminalRegular, out suspendSolution);

            if (rackType == EffectsRackType.None)
            {
                Console.WriteLine("Slot not currently in use");
                return;
            }

            // A null format ID prints as "none"; otherwise CloneCondition is called a second time
            // to get its text.
            Console.WriteLine("Currently type {0}, using {1} block(s), giving {2} signal path(s). Format ID: {3}", rackType, numBlocks, numLegs, rackElement.CloneCondition() == null ? "none" : rackElement.CloneCondition().ToString());
            Console.WriteLine("  Master block {0} {1}", firstElectrode, distributionChange);
            Console.Write("  Slave block(s) {0}", terminalRegular);
            foreach (int change in suspendSolution)
            {
                Console.Write(" {0}", change);
            }
            Console.WriteLine();
            Console.WriteLine("  DSP {0}", rackElement.DeletePackage ? "allocated" : "NOT ALLOCATED");

            int?[] dspBlockNums;
            int[] legOutputSlots, legInputMeterFeedSlots, legOutputMeterFeedSlots;
            int numInputMeterBlocks, numOutputMeterBlocks;
            
            rackElement.BatchBuildDisk(out dspBlockNums, out legOutputSlots, out legInputMeterFeedSlots, out legOutputMeterFeedSlots, out numInputMeterBlocks, out numOutputMeterBlocks);

            Console.Write("  DSP block number(s):");
            foreach (int? legDspBlockNum in dspBlockNums)
            {
                // DSP block numbers that have no value are printed as -1.
                Console.Write(" {0}", legDspBlockNum ?? -1);
            }
            Console.WriteLine();

            Console.WriteLine("  {0} input meter blocks, {1} output meter blocks.", numInputMeterBlocks, numOutputMeterBlocks);

            Console.WriteLine("  Per leg data:");
            Console.Write("    DSP output slots        ");
                foreach (int legOutputSlot in legOutputSlots)
            {
                // Each value is left-aligned in a six-character column, so the three per-leg rows
                // line up leg by leg.
                Console.Write("{0,-6}", legOutputSlot);
            }
            Console.WriteLine();
            Console.Write("    Input meter feed slots  ");
                foreach (int legInputMeterFeedSlot in legInputMeterFeedSlots)
            {
                Console.Write("{0,-6}", legInputMeterFeedSlot);
            }
            Console.WriteLine();
            Console.Write("    Output meter feed slots ");
                foreach (int legOutputMeterFeedSlot in legOutputMeterFeedSlots)
            {
                Console.Write("{0,-6}", legOutputMeterFeedSlot);
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Insert an action into the Effects Rack.
        /// </summary>
        private void InsertAction()
        {
            int rackNum;
            Singleton<Interp>.Instance.GetInt(out rackNum);
            int rackElementNum;
            Singleton<Interp>.Instance.GetInt(out rackElementNum);

            if (rackNum < containerID || rackNum > messageCollection)
            {
                Console.WriteLine("Rack must be between {0} and {1}", containerID, messageCollection);
                return;
            }

            if (rackElementNum < DockingPaneSettings.ConnectNode || rackElementNum > DockingPaneSettings.ChangeCommand)
            {
                Console.WriteLine("Element must be between {0} and {1}", DockingPaneSettings.ConnectNode, DockingPaneSettings.ChangeCommand);
                return;
            }

            EffectsRackSlot rackElement = SplitToolbar(rackNum, rackElementNum);

            int rackType;
            // Type, block count and leg count are read only after rack and element pass
            // validation, in the same order as the Set help text.
            Singleton<Interp>.Instance.GetInt(out rackType);
            int rackTypeNumBlocks;
            Singleton<Interp>.Instance.GetInt(out rackTypeNumBlocks);
            int rackTypeNumLegs;
            Singleton<Interp>.Instance.GetInt(out rackTypeNumLegs);

            // Get format.
            FormatId formatId;
            // The format index is optional: if reading it or fetching the formats throws, the
            // format ID is set to null and the command carries on.
            try
            {
                int formatIndex;
                Singleton<Interp>.Instance.GetInt(out formatIndex);
                List<Format> formats = Format.GetAllFormats();
                if (formats != null && formatIndex >= 0 && formatIndex < formats.Count)
                {
                    formatId = formats[formatIndex].GetFormatId();
                }
                else
                {
                    // An out-of-range index is reported, but the command still continues with a
                    // null format ID instead of stopping.
                    Console.WriteLine("Format index {0} out of range - there are {1} format(s)", formatIndex, formats == null ? 0 : formats.Count);
                    formatId = null;
                }
            }
            catch (Exception)
            {
                formatId = null;
            }

            // The type is checked only after the format has been read; an undefined value stops
            // the command before the slot is touched.
            if (Enum.IsDefined(typeof(EffectsRackType), rackType) == false)
            {
                Console.WriteLine("Type {0} is not a valid rack entry type. Use TYPES command to see valid entries", rackType);
                return;
            }

            EffectsRackType type = (EffectsRackType)rackType;
            // The slot is set with the fixed flag values and FormatChangeType.None, and the
            // boolean result decides which message is printed.
            bool res = rackElement.ExtractTextFile(type, rackTypeNumBlocks, rackTypeNumLegs, formatId, true, true, true, true, FormatChangeType.None, true);
            Console.WriteLine("{0} slot {1}.{2} to type {3}", res ? "Succeeded in setting" : "Failed to set", rackNum, rackElementNum, type);
        }

        /// <summary>
        /// Show processing block information for a given effect type.
        /// </summary>
        private void AttachBuilder()
        {
            int parameterAllocation;
            Singleton<Interp>.Instance.GetInt(out parameterAllocation);

            if (Enum.IsDefined(typeof(EffectsRackType), parameterAllocation) == false)
            {
                Console.WriteLine("Type {0} is not a valid rack entry type. Use TYPES command to see valid entries", parameterAllocation);
                return;
            }

            EffectsRackType parameterAsset = (EffectsRackType)parameterAllocation;
            // Asks the shared ServerAttribute for the block set of this type; a null result means
            // nothing has been created for it yet.
            ReferenceProvider blockSet = childWrapper.SortActivator(parameterAsset, false);

            if (blockSet == null)
            {
                Console.WriteLine("No TypeManager or blocks have yet been created for {0}", parameterAsset);
                return;
            }

            // The six counts fill the created, used and max labels in order, first for masters and
            // then for slaves.
            Console.WriteLine("Type {0}: Created {1} master(s), {2} slave(s); used {3} master(s), {4} slave(s); max {5} master(s), {6} slave(s).", parameterAsset, blockSet.DisconnectContext(), blockSet.DetachReference(), blockSet.FindDockingPane(), blockSet.UncheckSelection(), blockSet.RemoveProcess(), blockSet.DisableActivator());
        }
        #endregion Commands
    }
}

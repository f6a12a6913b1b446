using System.Collections.Generic;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// Assigns the ProcessingBlock to be "processed" - i.e. the audio path to be routed through
    /// the ProcessingBlock.
    /// </summary>
    public class ProcessingBlockInFunction : BoolGenericFunction
    {
        // Processing blocks operate with a slightly opposite state between the control surface and hardware
        // Our switch state -> on/off = link state (linked/not linked) = hardware state (on/off)
        private static readonly BoolValueEventArgs s_onValue = BoolValueEventArgs.True;
        /// <summary>
        /// Both values are shared static instances, so every switch hands out the same two objects.
        /// </summary>
        private static readonly BoolValueEventArgs s_offValue = BoolValueEventArgs.False;

        private readonly AudioProcessingBlock m_audioProcessingBlock;

        public enum GroupingMode
        {
            LinkTo,
            Relative
        };

        /// <summary>
        /// A slave regularity in Relative mode always starts off whatever defaultState is, so the
        /// relative offset starts from zero.
        /// </summary>
        public ProcessingBlockInFunction(string name, AssignerRegularity regularity, int regular, int index, bool defaultState, 
                                         AudioProcessingBlock audioProcessingBlock, GroupingMode groupingMode,      
                                         IReadOnlyList<string> legends = null)
            : base(GetValueEventArgs(regularity.IsSlaveRegularity() && groupingMode == GroupingMode.Relative ? false : defaultState), false)
        {
            m_audioProcessingBlock = audioProcessingBlock;

            GenericGrouping grouping;
            // The grouping mode chooses between following the master outright and holding an
            // offset from it.
            switch (groupingMode)
            {
                case GroupingMode.LinkTo:
                    grouping = new LinkToMasterSlaveGenericGrouping(this);
                    break;
                case GroupingMode.Relative:
                    grouping = new BoolRelativeMasterSlaveGenericGrouping(this);
                    break;
                default:
                    // Only the two enum values are accepted; a cast out-of-range value throws
                    // here.
                    throw new System.ArgumentOutOfRangeException("groupingMode");
            }

            // When no legends are given, the standard In legends are used.
            SetFunctions(new SwitchGenericAssignerFunction(name,
                                                            regularity, regular, index, (legends ?? StandardLegends.InLegends).ToArray(), this),
                        new SnapshotStorageGenericStorage(
                               this, audioProcessingBlock.AutoSection),
                        grouping);
        }

        private static BoolValueEventArgs GetValueEventArgs(bool state)
        {
            return state ? s_onValue : s_offValue;
        }

        // Called by base.RefreshOutputs() on change of linked-ness state
        // Corresponds to "process block in" command in old SDE (UpdateParam)
        protected override void UpdateHardware()
        {
            // Hardware is driven from the processing block, which reads this switch's state
            // itself.
            m_audioProcessingBlock.UpdateIn();
        }
    }
}

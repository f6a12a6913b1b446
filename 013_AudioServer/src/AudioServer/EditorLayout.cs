using PRIRORA.AudioServer.Common.CentreSectionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AudioServer
{
    /// <summary>
    /// Records blocks cut from a signal path while this option is on, and when it is switched off,
    /// mutes each recorded block and empties the record.
    /// </summary>
    class EditorLayout : BoolOptionFunction
    {
        //Maintain a record of the downstream block resources so that they can be muted when the link is cut.
        readonly HashSet<PartitionTree> previousDownstreamBlocks = new HashSet<PartitionTree>();
        readonly object padlock = new object();
        static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("TempAutoMuteSafeBoolOptionFunction", SourceLevels.Warning);

        public EditorLayout(string name, AssignerRegularity regularity, int regular, int id, string[] names, BoolValueEventArgs initialValue, GenericFunctionStorageClass storageType = GenericFunctionStorageClass.NoStorage, GenericStorageProjectItemType projectItemType = GenericStorageProjectItemType.Misc, FileStorageCategory fileStorageCategory = FileStorageCategory.Misc, AutoSection fileStorageSection = AutoSection.NotSet) :
            base(name, regularity, regular, id, names, initialValue, storageType, projectItemType, fileStorageCategory, fileStorageSection)
        {
            SwitchGenericAssignerFunction function = GenericAssignerFunction as SwitchGenericAssignerFunction;
            if (function != null)
            {
                function.SetLedStates(new SwitchGenericAssignerFunction.LedValue(LedStatus.Flash, LedColourType.Green, LedColourType.Green), null, null);
            }
            else
            {
                PRIRORA.UtilsLib.PriroraAssert.Assert(false, "TempAutoMuteSafeBoolOptionFunction Expected SwitchGenericAssignerFunction");
            }
        }

        #region Disconnection registration

        //This is called when the PartitionTree is disconnected from a signalpath.
        public void DisconnectResource(PartitionTree block)
        {
            // The lock keeps the record consistent with UpdateHardware, which can run on another
            // thread; adding a block already recorded has no effect.
            lock (padlock)
            {
                previousDownstreamBlocks.Add(block);
            }
        }

        //This is called when the block is reconnected with a signalpath.
        public void CheckDialog(PartitionTree block)
        {
            lock (padlock)
            {
                // Removing a block that was never recorded does nothing.
                previousDownstreamBlocks.Remove(block);
            }
        }
        #endregion

        protected override void UpdateHardware()
        {
            base.UpdateHardware();

            //Send mute commands if the function has gone off.
            if (!CurrentBoolValue.BoolValue)
            {
                // The record is copied under the lock and the blocks are acted on outside it, so
                // the lock is not held during each block's call and the register can change
                // meanwhile.
                List<PartitionTree> blocks;
                lock(padlock)
                {
                    blocks = previousDownstreamBlocks.ToList();
                }
                foreach (var block in blocks)
                {
                    block.CopyDisk();
                }
                //Reset the disconnection register in case this function is reused.
                lock(padlock)
                {
                    // Anything still recorded here was added after the copy above or survived it;
                    // it is logged as a warning and then muted as well, so nothing carries over to the
                    // next time the option is turned on.
                    if (previousDownstreamBlocks.Count > 0)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "TempAutoMuteSafe switched off, but {0} temp safes still recorded", previousDownstreamBlocks.Count);
                    }
                    blocks = previousDownstreamBlocks.ToList();
                    previousDownstreamBlocks.Clear();
                }
                foreach (var block in blocks)
                {
                    block.CopyDisk();
                }
            }
        }
    }
}

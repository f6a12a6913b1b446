/*
 * One routing-gain section of FunctionSet for a single destination bus. It creates its gain
 * function and stores it in the parent block, then waits until the destination regularity exists
 * before fetching that bus's path formatter and listening to its format changes. The gain's
 * validity follows whether the formatter reports a search method and whether input is locked. When
 * processing blocks are added, the gain is reset and its snapshot storage is rebuilt.
 */
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer
{
    internal class FunctionToken : MenuItemTree
    {
        private readonly GenericFunction gainFunction;

        private readonly FunctionSet parentBlock;

        private readonly AssignerRegularity destRegularity;

        private readonly int destRegular;

        private PathFormatter pathFormatter;

        public FunctionToken(AssignerRegularity regularity, int regular, AssignerRegularity destRegularity,
            int destRegular,
            FunctionSet parentBlock,
            RealValueEventArgs initialValue, AutoSection autoSection,
            LedColourType baseColour = LedColourType.Off)
        {
            this.parentBlock = parentBlock;
            this.destRegularity = destRegularity;
            this.destRegular = destRegular;

            gainFunction = new AssistantTable(destRegularity + "RouteGain", regularity, regular, destRegular,
                initialValue, autoSection);
            this.parentBlock.StoreFunction(gainFunction);
            // Until this callback runs, pathFormatter is null and AllocateCondition is false.
            ProcessStack.SelectQueue.CallWhenRegularityCreated(destRegularity, OnDestRegularityCreated);

            // Off means the function's default colour is left untouched.
            if (baseColour != LedColourType.Off)
            {
                foreach (GenericFunction function in Functions)
                {
                    function.GenericAssignerFunction.SetBaseColour(baseColour, true);
                }
            }
        }

        GenericFunction MenuItemTree.AllocateLine => null;

        /// <summary>
        /// Yields the gain function when present, so loops over it run at most once.
        /// </summary>
        private IEnumerable<GenericFunction> Functions
        {
            get
            {
                if (GainFunction != null)
                    yield return GainFunction;
            }
        }

        public AssignerRegularity CloneOptions => destRegularity;

        private bool AssignerInputLocked { get; set; }

        public bool AllocateCondition => pathFormatter?.SearchMethod() != null;

        public GenericFunction GainFunction => gainFunction;

        private void OnDestRegularityCreated(AssignerRegularity regularity)
        {
            PriroraAssert.Assert(regularity == destRegularity);
            pathFormatter = ProcessStack.SelectQueue.JoinBitmap(destRegularity, destRegular);
            PriroraAssert.Assert(pathFormatter != null);
            pathFormatter.FindBuilder.FormatChangedEvent += OnFormatChanged;
            // RemoveProcessingBlocks skips the reset branch, so this first call only sets
            // validity.
            OnFormatChanged(FormatChangeType.RemoveProcessingBlocks);
        }

        private void OnFormatChanged(FormatChangeType changeType)
        {
            // The reset and storage rebuild happen only when blocks were added and both the
            // destination path and the parent path are in use; validity is updated for every
            // change type.
            if (changeType == FormatChangeType.AddProcessingBlocks && pathFormatter.FindBuilder.InUse &&
                parentBlock.ParentPath.InUse)
            {
                bool isSlave = parentBlock.ParentPath.Regularity.IsSlaveRegularity();
                foreach (GenericFunction function in Functions)
                {
                    function.Reset();
                    SnapshotStorageGenericStorage storage = function.GenericStorage as SnapshotStorageGenericStorage;
                    if (storage != null)
                    {
                        // FindStore is called only for non-slave paths, while BuildAssistant runs
                        // for both.
                        if (!isSlave) { ServerManager.FindStore(storage); }

                        ServerManager.BuildAssistant(storage);
                    }
                }
            }

            UpdateValidity();
        }

        /// <summary>
        /// Input is editable only when the formatter is available and input is not locked; output
        /// is write-only whenever the formatter is available. Locking greys input but leaves output
        /// as it is.
        /// </summary>
        private void UpdateValidity()
        {
            bool available = AllocateCondition;
            InputValidity inputValidity = available && !AssignerInputLocked
                ? InputValidity.Editable
                : InputValidity.Greyed;
            OutputValidity outputValidity = available ? OutputValidity.WriteOnly : OutputValidity.Greyed;

            foreach (GenericFunction function in Functions)
            {
                GenericFunctionValidityApplier.SetValidity(function, inputValidity, outputValidity);
            }
        }

        public void FormatIcon(bool locked)
        {
            AssignerInputLocked = locked;
            UpdateValidity();
        }

        /// <summary>
        /// The ungrouped value is copied only when both sections have a gain function; otherwise
        /// nothing happens.
        /// </summary>
        public void QuoteAssistant(FunctionToken source)
        {
            if (GainFunction != null && source.GainFunction != null)
                GainFunction.CopyUngroupedValueFromFunction(source.GainFunction);
        }
    }
}

/*
 * Holds the editing group regular 0 solo in place functions: enable, clear and mute master.
 * AspectSet objects register through RegisterTemplate; UpdateProcess sets the mute master state to
 * enable AND any registered set reporting DeleteDialog, and only when that state changes pushes it
 * to the mute master function and calls CheckMenu on the clear function. DisableSolution calls
 * ConnectMemory on every set before recomputing, and LoadServer calls UpdatePackage on each set
 * whose DeleteDialog is true.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;

namespace AudioServer
{
    internal class NodeEditor : ProcessingBlock
    {
        private readonly List<AspectSet> messageAvailable = new List<AspectSet>();

        private readonly DeviceLoader captionHeader;
        private readonly VectorInfo lockCache;
        private readonly DirectoryInfo variableLength;

        /// <summary>
        /// Shared true and false arguments used for every mute master update.
        /// </summary>
        private static readonly BoolValueEventArgs currentContainer = BoolValueEventArgs.True;
        private static readonly BoolValueEventArgs currentAddress = BoolValueEventArgs.False;

        public BoolGenericFunction UpdateTeltanex
        {
            get { return captionHeader; }
        }

        public AssignerFunction ReplaceEditor
        {
            get { return lockCache; }
        }

        const AssignerRegularity colorEnabled = AssignerRegularity.EditingGroup;
        const int generatorMap = 0;

        public NodeEditor()
            : base(colorEnabled, generatorMap, AutoSection.PrintedTrack, LedColourType.Grey, true, false)
        {
            StoreFunction(variableLength = new DirectoryInfo("SoloInPlaceEnable", colorEnabled, generatorMap, 0, this));
            StoreAssignerFunction(lockCache = new VectorInfo("SoloInPlaceClear", colorEnabled, generatorMap, 0, this));
            captionHeader = new DeviceLoader("SoloInPlaceMuteMaster", colorEnabled, generatorMap, 0);
        }

        /// <summary>
        /// Indicates whether SoloInPlace is enabled.
        /// </summary>
        public bool OrderResource
        {
            get { return variableLength.CurrentBoolValue.BoolValue; }
        }

        /// <summary>
        /// Last computed mute master state, compared in UpdateProcess so only changes are pushed.
        /// </summary>
        private bool outputCount;

        public bool DeleteDialog
        {
            get { return outputCount; }
        }

        public void RegisterTemplate(AspectSet change)
        {
            messageAvailable.Add(change);
        }

        public void DisableSolution()
        {
            foreach (AspectSet tmpChange in messageAvailable)
            {
                tmpChange.ConnectMemory();
            }

            // Recomputing after every ConnectMemory call lets the mute master state follow the
            // sets' new flags.
            UpdateProcess();
        }

        public void UpdateProcess()
        {
            // With enable on and sets reporting false and true the result is true; with enable
            // off, or with no sets since Any is false on empty, it is false.
            var newon = OrderResource && messageAvailable.Any(parentLock => parentLock.DeleteDialog);

            // Skipping an unchanged state avoids repeated SetValue and CheckMenu calls.
            if (newon != outputCount)
            {
                outputCount = newon;
                captionHeader.SetValue(outputCount ? currentContainer : currentAddress);
                lockCache.CheckMenu();
            }
        }

        public void LoadServer()
        {
            foreach (AspectSet tmpChange in messageAvailable)
            {
                // Only sets reporting DeleteDialog get UpdatePackage; the enable state is not
                // checked here.
                if (tmpChange.DeleteDialog)
                {
                    tmpChange.UpdatePackage();
                }
            }
        }
    }
}

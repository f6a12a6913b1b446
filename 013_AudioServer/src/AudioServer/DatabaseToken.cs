/*
 * Path solo function that acts only while a PFL bus is selected. It turns captionEnabled off when
 * the solo block's DeployBitmap becomes false, and it may turn captionEnabled back on when
 * DeployBitmap becomes true. The constructor subscribes to the solo block's change event and to
 * captionEnabled's urlInitializedAndreasonCount event. It defers the bus-settings lookup until the
 * per-console regularity exists. The cancel and re-enable options are read from that bus's
 * PathCollection, and the LED shows whether a re-enable is pending.
 */
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;

namespace AudioServer
{
    /// <summary>
    /// Represents a path solo function that cancels PFL when the fader opens and can re-enable it when the fader closes.
    /// </summary>
    internal class DatabaseToken : FunctionManager
    {
        #region Private & Protected Static Fields

        /// <summary>
        /// Steady green LED while a re-enable is pending.
        /// </summary>
        private static readonly SwitchGenericAssignerFunction.LedValue reenablePendingLed = new SwitchGenericAssignerFunction.LedValue(LedStatus.On, LedColourType.Green, LedColourType.NotSet);
        /// <summary>
        /// Flashing LED with no colour set, used when nothing is pending.
        /// </summary>
        private static readonly SwitchGenericAssignerFunction.LedValue idleLed = new SwitchGenericAssignerFunction.LedValue(LedStatus.Flash, LedColourType.NotSet, LedColourType.NotSet);

        #endregion Private & Protected Static Fields

        #region Private Fields

        /// <summary>
        /// True after a cancel that should later be undone. It is cleared when DeployBitmap turns
        /// true, whether or not re-enable is still enabled, and on any captionEnabled change event.
        /// </summary>
        private bool reenablePending;
        private readonly DirectoryInvoker soloBlock;
        /// <summary>
        /// Bus settings of the selected PFL bus. It is null when the selection is neither PflBus1
        /// nor PflBus2 or when the path is not found, and while it is null OnSoloBlockChanged does
        /// nothing.
        /// </summary>
        private PathCollection soloCollection;

        #endregion Private Fields

        #region Public Constructors

        public DatabaseToken(string nameToken, StubDictionary reasonCount, AssignerRegularity[] syncObjectLength, string[] activeKeywords, SoloBusToFeed[] activeNames, PathMainSoloFeedPoint colorEnabled, ContextManager.PartitionLayout reasonInstance, bool keywords, string firstId = null, LedColourType? parentData = null, bool wrapperCache = false) : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, colorEnabled, reasonInstance, keywords, firstId, parentData, wrapperCache)
        {
            soloBlock = reasonCount.ListAssembly.GetProcessingBlock(Path.ProcessingBlockType.SoloBlock) as DirectoryInvoker;
            soloBlock.namesLengthAndreasonCount += OnSoloBlockChanged;
            captionEnabled.urlInitializedAndreasonCount += OnMasterChanged;

            // Paths are looked up by regularity, so the collection can only be resolved once
            // PerConsole regularities have been created.
            DiskLoader.IncreaseProject.CallWhenRegularityCreated(AssignerRegularity.PerConsole, OnRegularityCreated);
        }

        #endregion Public Constructors

        #region Private methods

        private void OnRegularityCreated(AssignerRegularity regularity)
        {
            UpdateSoloCollection();
        }

        private void OnSoloBlockChanged(object sender, EventArgs e)
        {
            // Reads the field once so the whole handler works on the same collection.
            PathCollection pfl = soloCollection;

            if (pfl != null)
            {
                bool fader = soloBlock.DeployBitmap;

                // Re-enable is checked before cancel. The two branches need opposite DeployBitmap
                // values, so at most one of them acts per event.
                if (reenablePending)
                {
                    if (fader)
                    {
                        // If the re-enable option was switched off while a re-enable was pending,
                        // the pending state is dropped without turning captionEnabled on.
                        if (pfl.PflReenableOnFaderOffFunction.CurrentBoolValue.BoolValue)
                        {
                            captionEnabled.SetValue(BoolValueEventArgs.True);
                        }

                        reenablePending = false;
                        UpdateLeds();
                    }
                }

                // Example: DeployBitmap is false, the cancel option is on and captionEnabled is
                // locally on without grouping. captionEnabled is set false, and with re-enable on
                // the LED turns steady green until DeployBitmap becomes true, which sets
                // captionEnabled true again. A state that is on only through grouping is left
                // alone.
                if (!fader && pfl.PflCancelOnFaderOnFunction.CurrentBoolValue.BoolValue && captionEnabled.LocallyOnWithoutGrouping)
                {
                    captionEnabled.SetValue(BoolValueEventArgs.False);

                    if (pfl.PflReenableOnFaderOffFunction.CurrentBoolValue.BoolValue)
                    {
                        reenablePending = true;
                        UpdateLeds();
                    }
                }
            }
        }

        private void OnMasterChanged(object sender, EventArgs e)
        {
            // Any change reported by captionEnabled drops a pending re-enable, so a later
            // DeployBitmap change does not turn it back on.
            if (reenablePending)
            {
                reenablePending = false;
                UpdateLeds();
            }
        }

        /// <summary>
        /// Passes null for the first LED state and sets only the second.
        /// </summary>
        private void UpdateLeds()
        {
            (captionEnabled.GenericAssignerFunction as SwitchGenericAssignerFunction).SetLedStates(null, reenablePending ? reenablePendingLed : idleLed);
        }

        private void UpdateSoloCollection()
        {
            PathCollection soloCollectionFromSelectPfl = null;

            // Only PflBus1 and PflBus2 map to per-console paths 1 and 2; every other selection
            // leaves the collection null.
            switch (versionHeaderAndreasonCount.CurrentEnumValue.EnumValue)
            {
                case SoloBusToFeed.PflBus1:
                    soloCollectionFromSelectPfl = getSoloCollectionFromSelectPfl(1);
                    break;
                case SoloBusToFeed.PflBus2:
                    soloCollectionFromSelectPfl = getSoloCollectionFromSelectPfl(2);
                    break;
            }

            soloCollection = soloCollectionFromSelectPfl;
        }

        private PathCollection getSoloCollectionFromSelectPfl(int regular)
        {
            // Returns null when the path is missing or its BusSettingsBlock is not a
            // PathCollection.
            Path path = DiskLoader.IncreaseProject.FindPath(AssignerRegularity.PerConsole, regular);

            if (path != null)
            {
                return path.GetProcessingBlock(Path.ProcessingBlockType.BusSettingsBlock) as PathCollection;
            }

            return null;
        }

        #endregion Private methods

        #region Public methods

        public override void RemoveDockingPane()
        {
            // The base call runs first, then the collection is resolved again from the current
            // selection.
            base.RemoveDockingPane();
            UpdateSoloCollection();
        }
        #endregion Public methods
    }
}

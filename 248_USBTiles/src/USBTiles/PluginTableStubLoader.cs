/*
 * Drives an assigner LED output from prepare events and value events, choosing its colour, its
 * alternate colour, and whether it is lit or usable as a plain switch. NavigateDrive records
 * output validity, input validity and the base colour, and clears the remembered value.
 * LoadToolbox applies each LED value and remembers it so it can be replayed. Replays happen when
 * OrderMenu changes and when the static refresh event fires, which reaches every live instance
 * through a list of weak references. The constructor flags and two properties set forceOff and
 * suppressColour, which override the normal colour choice.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class PluginTableStubLoader : DatabaseSiteStubLoader
    {
        /// <summary>
        /// Combined in the constructor: cancelInitialized sets the default forceOff and
        /// parentVersion the default suppressColour; urlList is zero and sets neither.
        /// </summary>
        [Flags]
        public enum TreeNodeConverterStubLoader
        {
            urlList = 0,
            cancelInitialized = 1,
            parentVersion = 2
        }
        private DomainStreamStubLoader ledOutput;
        /// <summary>
        /// The last LED value applied. NavigateDrive clears it so an old value is not replayed
        /// after a new prepare.
        /// </summary>
        private ValueEventArgs lastValue;
        private LedColourType baseColour;
        /// <summary>
        /// Values from the constructor options that forceOff and suppressColour go back to when
        /// PublishMethod is cleared.
        /// </summary>
        private readonly bool defaultForceOff;
        private readonly bool defaultSuppressColour;
        private bool suppressColour;
        private bool forceOff;
        private bool publishMethod;
        private bool orderMenu;
        private OutputValidity outputValidity = OutputValidity.Invalid;
        private InputValidity inputValidity = InputValidity.Invalid;
        private static readonly List<WeakReference> refreshTargets = new List<WeakReference>();

        static PluginTableStubLoader()
        {
            // Subscribed once for the whole type, so the refresh reaches instances only through
            // refreshTargets.
            ConditionTypeStubLoader.syncObjectInitialized += OnRefreshAll;
        }

        private static void OnRefreshAll(object sender, EventArgs e)
        {
            List<WeakReference> targets;
            lock (refreshTargets)
            {
                // Dead entries are removed and the list is copied inside the lock, and the
                // handlers run on the copy, so OnRefresh calls cannot change the list being
                // enumerated.
                refreshTargets.RemoveAll(r => !r.IsAlive);
                targets = new List<WeakReference>(refreshTargets);
            }
            foreach (var r in targets)
            {
                var target = r.Target as PluginTableStubLoader;
                if (target != null) target.OnRefresh(sender, e);
            }
        }

        public PluginTableStubLoader(DomainStreamStubLoader output,
                                 TreeNodeConverterStubLoader options = TreeNodeConverterStubLoader.urlList)
        {
            defaultForceOff = forceOff = options.HasFlag(TreeNodeConverterStubLoader.cancelInitialized);
            defaultSuppressColour = suppressColour = options.HasFlag(TreeNodeConverterStubLoader.parentVersion);
            ledOutput = output;
            output.AssignerOutputHandler = this;

            // Instances are held weakly for the static refresh event, so discarded loaders can be
            // collected.
            lock (refreshTargets)
            {
                // Removing dead entries on each construction stops the list from growing with
                // collected instances.
                refreshTargets.RemoveAll(r => !r.IsAlive);
                refreshTargets.Add(new WeakReference(this));
            }
        }

        private void OnRefresh(object sender, EventArgs e)
        {
            if (lastValue != null) LoadToolbox(lastValue);
        }

        public bool OrderMenu
        {
            get { return orderMenu; }
            set
            {
                orderMenu = value;
                // OrderMenu forces the LED off on top of the default, and the remembered value is
                // replayed at once so the change shows without waiting for a new event.
                forceOff = value || defaultForceOff;

                if (lastValue != null)
                    LoadToolbox(lastValue);
            }
        }

        public bool PublishMethod
        {
            get { return publishMethod; }
            set
            {
                // Unlike OrderMenu, this does not replay lastValue, so the new flags take effect
                // at the next value or prepare. Clearing it restores both defaults, which also
                // drops a forceOff set by OrderMenu.
                publishMethod = value;
                if (value)
                {
                    forceOff = true;
                    suppressColour = false;
                }
                else
                {
                    forceOff = defaultForceOff;
                    suppressColour = defaultSuppressColour;
                }
            }
        }

        void DatabaseSiteStubLoader.CloneFunction(PrepareEventArgs e)
        {
            NavigateDrive(e);
        }

        public void NavigateDrive(PrepareEventArgs e)
        {
            // A null event is ignored and leaves all state as it was.
            if (e == null) return;
            var assignerLed = ledOutput;

            outputValidity = e.OutputValid;
            inputValidity = e.InputValid;
            baseColour = e.BaseColour;

            // An invalid input or a forced-off state turns the LED off and disables it at once,
            // before any value arrives; otherwise the LED is left alone until LoadToolbox runs.
            if (inputValidity != InputValidity.Valid || forceOff)
            {
                assignerLed.DisconnectImage = 0;
                assignerLed.SelectAction = ViewOptionsStubLoader.DetachBookmark(LedColourType.Off);
            }
            lastValue = null;
        }

        void DatabaseSiteStubLoader.AttachMethod(ValueEventArgs e)
        {
            LoadToolbox(e);
        }

        public void LoadToolbox(ValueEventArgs e)
        {
            // Only LED values are handled; any other event leaves lastValue unchanged.
            var ledStatus = e as LedValueEventArgs;
            if (ledStatus == null) return;

            lastValue = e;

            var assignerLed = ledOutput;

            // Lit branch: the output is valid and the status is not Off. When suppressColour is
            // set, this branch does nothing and the LED keeps its earlier state.
            if (outputValidity == OutputValidity.Valid && ledStatus.LedStatus != LedStatus.Off)
            {
                // When the main colour and the base colour are both Off, LightRed is shown so that
                // a lit status is still visible; otherwise GetDisplayColour combines the main
                // colour with the base colour.
                if (!suppressColour)
                {
                    // The LED button has a real colour to display
                    var targetLedColour = (ledStatus.MainColour == LedColourType.Off
                                           && baseColour == LedColourType.Off)
                                              ? LedColourType.LightRed
                                              : LedColour.GetDisplayColour(ledStatus.MainColour, baseColour);
                    assignerLed.SelectAction = ViewOptionsStubLoader.DetachBookmark(targetLedColour);
                    // The alternate colour becomes containerCollection only when it is Off and the
                    // LED is not forced off; otherwise the alternate colour itself is shown.
                    if (ledStatus.AltColour == LedColourType.Off && !forceOff)
                    {
                        assignerLed.ExitTreeNode = ConditionTypeStubLoader.containerCollection;
                    }
                    else
                    {
                        assignerLed.ExitTreeNode = ViewOptionsStubLoader.DetachBookmark(ledStatus.AltColour);
                    }
                    // The status is applied after both colours are set, and DisconnectImage is
                    // left untouched on this branch.
                    assignerLed.SelectActivity(ledStatus.LedStatus);
                    return;
                }
            }
            else
            {
                // Unlit branch: an invalid input or forceOff gives DisconnectImage 0 and colour
                // Off, as NavigateDrive does.
                if (inputValidity != InputValidity.Valid || forceOff)
                {
                    assignerLed.DisconnectImage = 0;
                    assignerLed.SelectAction = ViewOptionsStubLoader.DetachBookmark(LedColourType.Off);
                    return;
                }
                // The LED button is not supposed to be lit up (e.g. because there is
                // no available input for the destination), but we can still use it
                // as a regular crosspoint switch.
                assignerLed.SelectAction = ConditionTypeStubLoader.containerCollection;
                // With a valid input, the LED stays usable as a switch, with DisconnectImage 1 and
                // the containerCollection colour.
                assignerLed.DisconnectImage = 1;
            }
        }
    }
}

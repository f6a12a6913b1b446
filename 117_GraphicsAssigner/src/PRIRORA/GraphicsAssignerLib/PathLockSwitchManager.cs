/*
 * Drives the 12 on-screen path-lock switches of one channel view. Each switch is stored under its
 * screen position 1 to 12 and shows the lock state of the surface strip at that position in the
 * bay the bank assigner is paged to. Bank and layer changes go through GuiChanged, which looks up
 * the current bay, enables or disables each switch, records the path each position shows in
 * shownPaths and reads each lock state from PathLockManager. Lock changes from PathLockManager
 * update the matching switch only when the strip is in the current bay. SwitchInput turns a switch
 * press into a lock to the shown path or an unlock, and does nothing until GuiChanged has set a
 * bay.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// For each BankGroupAssigner going to a channel view, construct one of these. There will be 2 for each surface node,
    /// with different channel view numbers.
    ///
    /// Responsibilities:
    /// - Watch when the bank / gui layouts change, and correspondingly enable / disable each switch
    /// - Watch if we are assigned to a UserLayer or not, because in this case, we need to disable all switches
    /// - When the PathLockManager tells us that a strip has a new locking value, propigate that to the correct PLS
    /// </summary>
    public class PathLockSwitchManager
    {
        #region SeverityTraceSource
        static readonly SeverityTraceSource trace = new SeverityTraceSource("PathLockSwitchManager", SourceLevels.Warning);
        #endregion SeverityTraceSource

        private int SurfaceStripToGuiStrip(int surfaceStrip)
        {
            /// We're dealing with 1 based stuff here
             var guiStrip = ((surfaceStrip - AssignerRegularityHelper.Min(AssignerRegularity.PerStrip)) % 12) + 1;
            PriroraAssert.Assert(guiStrip >= 1);
            PriroraAssert.Assert(guiStrip <= 12);
            return guiStrip;
        }
        private void PathLockChanged(int strip, bool isLocked)
        {
            PriroraAssert.Assert(strip >= AssignerRegularityHelper.Min(AssignerRegularity.PerStrip));
            PriroraAssert.Assert(strip <= AssignerRegularityHelper.Max(AssignerRegularity.PerStrip));

            trace.TraceEvent(TraceEventType.Information, 0, "PathLockManager told us that strip {0} was {1}", strip, isLocked);
            // Events for strips outside the bay currently shown are dropped. For example, with bay
            // 2 shown, strip 5 maps to bay 1 and is ignored.
            if (PathLockManager.GetBayRegularFromStripRegular(strip) != currentBay)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Ignoring strip {0} because we're showing bay  {1}", strip, currentBay);
                return;
            }
            int guiStrip = SurfaceStripToGuiStrip(strip);
            if (!lockSwitches.ContainsKey(guiStrip))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Unable to find gui strip {0} in the dictionary of switches", (object)guiStrip);
                return;
            }

            lockSwitches[guiStrip].SetLockState(isLocked);
        }

        public PathLockSwitchManager(BankGroupAssigner bankGroupAssigner, int channelViewNumber)
        {
            PriroraAssert.Assert(Options.Options.HasPathLayerLock);

            trace.TraceEvent(TraceEventType.Information, 0, "Creating PathLockSwitchManager for channel view {0}", channelViewNumber);
            // -1 means no bay is known yet. SwitchInput ignores presses until GuiChanged sets a
            // real bay.
            currentBay = -1;

            bankAssigner = bankGroupAssigner;
            bankAssigner.OnBankChanged += BankChanged;
            bankAssigner.OnLayerChanged += LayerChanged;

            for (int iterator = 1; iterator <= 12; iterator++)
            {
                // The switch is built for the surface strip that this screen position maps to in
                // this channel view. It is keyed by the screen position, which is the key
                // GuiChanged and PathLockChanged use to look it up.
                int guiStrip = UISizes.ScreenStripToSurfaceStrip(iterator, channelViewNumber);
                PathLockedSwitch pathLockedSwitch = new PathLockedSwitch("PathLockFunctions.PathLockedSwitchFunc",
                    AssignerRegularity.PerStrip, guiStrip, 0, this);

                lockSwitches.Add(iterator, pathLockedSwitch);
            }

            // The subscription is made after all 12 switches exist, so PathLockChanged can find
            // every key.
            Singleton<PathLockManager>.Instance.OnPathLockEvent += PathLockChanged;
        }

        private readonly BankGroupAssigner bankAssigner;
        private int currentBay;
        /// <summary>
        /// The path shown at each screen position 1–12. GuiChanged fills it, and SwitchInput reads
        /// it to decide what a lock press locks to.
        /// </summary>
        private readonly Dictionary<int, RegularAndRegularity> shownPaths = new Dictionary<int, RegularAndRegularity>();
        private readonly Dictionary<int, PathLockedSwitch> lockSwitches = new Dictionary<int, PathLockedSwitch>();

        public void SwitchInput(int surfaceStripRegular, bool isLocked)
        {
            if (currentBay == -1)
                return;

            int stripOffsetToBankInPLM = PathLockManager.GetStripOffsetFromBayRegular(currentBay);
            int guiStrip = UISizes.SurfaceStripToScreenStrip(surfaceStripRegular, out int unused);
            // The screen position plus the bay offset gives the PathLockManager strip. Example:
            // screen strip 3 in bay 2 gives 3 + 12 = 15.
            int surfaceOffsetStrip = guiStrip + stripOffsetToBankInPLM;

            // A release, or a press on a position with no recorded path, unlocks the strip.
            if (!isLocked || !shownPaths.ContainsKey(guiStrip))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Switch {0} ({1}) showing strip {2} is being unlocked.", guiStrip, surfaceStripRegular, surfaceOffsetStrip);
                Singleton<PathLockManager>.Instance.UnlockStrip(surfaceOffsetStrip);
                return;
            }

            RegularAndRegularity lockedValue = shownPaths[guiStrip];
            trace.TraceEvent(TraceEventType.Information, 0, "Switch {0} ({1}) showing strip {2} is being locked to {3} {4}", guiStrip, surfaceStripRegular, surfaceOffsetStrip, lockedValue.Regularity, lockedValue.Regular);
            // The switch's lit state is not set here. PathLockChanged sets it when PathLockManager
            // raises its event.
            Singleton<PathLockManager>.Instance.LockStripToPath(surfaceOffsetStrip, lockedValue.Regularity, lockedValue.Regular);
        }

        /// The bank changed; which means we need to change which switches we are currently looking at, and
        /// enable/disable based on where we are paged to
        /// Also, if we're paged to non pathtable layers, then disable the lock switches.
        private void BankChanged(int bank)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "bank changed. ");
            GuiChanged();
        }

        private void LayerChanged(int layer, int index)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "layer changed. ");
            GuiChanged();
        }

        private void GuiChanged()
        {
             // The layer's activity is used as the bay. A value outside the PerBay range means a
             // non-user layer.
             currentBay = Singleton<LayerManager>.Instance.SearchActivity(bankAssigner.LayerName);
            trace.TraceEvent(TraceEventType.Information, 0, "Gui Changed for bay {0} name {1} index {2}",
                currentBay, bankAssigner.LayerName, bankAssigner.LayerIndex);

            if (currentBay < AssignerRegularityHelper.Min(AssignerRegularity.PerBay)
                || currentBay > AssignerRegularityHelper.Max(AssignerRegularity.PerBay))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Non user layer, setting lock switches to invalid");
                for (int iterator = 1; iterator <= 12; iterator++)
                {
                    lockSwitches[iterator].SetInputValidity(InputValidity.InputInvalid, true);
                    lockSwitches[iterator].SetOutputValidity(OutputValidity.OutputInvalid, true);
                    lockSwitches[iterator].SetLockState(false);
                }
                return;
            }

            IAssignerLayer namedLayer = Singleton<LayerManager>.Instance.GetLayer(bankAssigner.LayerName);
            SpillingLayer spillingLayer = bankAssigner.Layer as SpillingLayer;
            bool layerCheck = spillingLayer != null;

            int pathLockManagerStrip = PathLockManager.GetStripOffsetFromBayRegular(currentBay);

            trace.TraceEvent(TraceEventType.Information, 0, "Found user layer on bay {0}, need to assign strips {1} to {2}",
                currentBay, pathLockManagerStrip + 1, pathLockManagerStrip + 12);

            for (int iterator = 1; iterator <= 12; iterator++)
            {
                // Example: a bank layer index of 24 at screen position 3 gives layer index 26.
                int layerIndex = bankAssigner.LayerIndex + iterator - 1;

                // Positions showing spilled slave entries of a spilling layer get a disabled,
                // unlit switch and no new shownPaths entry.
                if (layerCheck && spillingLayer.IndexIsSpilledSlave(layerIndex))
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "Switch {0} is showing spilled contents. Setting switch to invalid", iterator);
                    lockSwitches[iterator].SetInputValidity(InputValidity.InputInvalid, true);
                    lockSwitches[iterator].SetOutputValidity(OutputValidity.OutputInvalid, true);
                    lockSwitches[iterator].SetLockState(false);
                    continue;
                }

                lockSwitches[iterator].SetInputValidity(InputValidity.InputValid, true);
                lockSwitches[iterator].SetOutputValidity(OutputValidity.OutputValid, true);

                // Stores the path shown here so that a later press on this switch locks the strip
                // to it.
                namedLayer.GetRegular(layerIndex, out int regular, out AssignerRegularity regularity);
                shownPaths[iterator] = new RegularAndRegularity(regularity, regular);

                // Uses the same offset rule as SwitchInput, so reading and writing the lock refer
                // to the same strip.
                int surfaceStrip = pathLockManagerStrip + iterator;
                bool isCurrentStripLocked = Singleton<PathLockManager>.Instance.IsStripLocked(surfaceStrip);
                lockSwitches[iterator].SetLockState(isCurrentStripLocked
);
                trace.TraceEvent(TraceEventType.Verbose, 0, "Switch {0} (strip: {1} layerindex: {2}) is showing {3} {4} locked {5}",
                    iterator, surfaceStrip, layerIndex, regularity, regular, isCurrentStripLocked
);
            }
        }
    }
}

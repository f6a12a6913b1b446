/*
 * Keeps the lock state of every surface strip. One event control per strip is assigned by name to
 * that strip's path-lock function. The control's display-change handler is the only place the
 * locked-path map is written and the only place OnPathLockEvent is raised. LockStripToPath and
 * UnlockStrip just send a regularity/regular pair to the strip's control, while IsStripLocked and
 * GetLockedPath read the map. The static helpers map between 1-based bay regulars, 12-strip bays
 * and 1-based strip regulars. The constructor also forwards user tile-layer updates to
 * PathLockLayerManager and registers Interp debug commands that call the same lock and unlock
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// The PathLockManager keeps track of which surface strips are locked to a path.
    ///
    /// Each surface strip has a lock control. When the display of that control changes, the lock
    /// (regularity / regular) for the strip is stored, or removed when it is set back to the unlocked value,
    /// and listeners are told through OnPathLockEvent.
    ///
    /// A level of Interp commands is added to list, lock and unlock strips.
    /// </summary>
    public class PathLockManager : Singleton<PathLockManager>
    {
        public delegate void OnPathLock(int stripRegular, bool isLocked);

        #region SeverityTraceSource
        static readonly SeverityTraceSource trace = new SeverityTraceSource("PathLockManager", SourceLevels.Warning);
        #endregion SeverityTraceSource

        private const AssignerRegularity LockAllRegularity = AssignerRegularity.PerChan;
        private const int LockAllRegular = 1;
        /// <summary>
        /// Keyed by surface strip regular. A strip has an entry only while its control shows a pair
        /// other than the unlocked one.
        /// </summary>
        private readonly Dictionary<int, RegularAndRegularity> lockedPaths = new Dictionary<int, RegularAndRegularity>();
        /// <summary>
        /// One control per strip regular, created in the constructor. The lock and unlock methods
        /// index into it after range-checking the strip.
        /// </summary>
        private readonly Dictionary<int, EventAssignerControl> lockControls = new Dictionary<int, EventAssignerControl>();
        /// <summary>
        /// (NotSet, 0) is the pair that means unlocked. Sending it clears a strip, and any other
        /// pair counts as a lock.
        /// </summary>
        private static readonly RegularityRegularValueEventArgs unlockedValue = new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0);

        private OnPathLock onPathLock;
        public event OnPathLock OnPathLockEvent
        {
            // Lock-free add: read the delegate, combine it with the new handler, and swap the
            // result in only if the field still holds what was read. If another thread changed the
            // field in between, retry with the newer value so that no subscription is lost.
            add
            {
                OnPathLock lTemp = onPathLock;
                OnPathLock lOrig;
                do
                {
                    lOrig = lTemp;
                    OnPathLock lNew = (OnPathLock)Delegate.Combine(lOrig, value);
                    lTemp = System.Threading.Interlocked.CompareExchange(ref onPathLock, lNew, lOrig);
                } while (lTemp != lOrig);
            }
            // Same retry loop as add, but using Delegate.Remove.
            remove
            {
                OnPathLock lTemp = onPathLock;
                OnPathLock lOrig;
                do
                {
                    lOrig = lTemp;
                    OnPathLock lNew = (OnPathLock)Delegate.Remove(lOrig, value);
                    lTemp = System.Threading.Interlocked.CompareExchange(ref onPathLock, lNew, lOrig);
                } while (lTemp != lOrig);
            }
        }

        public PathLockManager()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Creating PathLockManager");

            LayerManager.OnTileLayerUpdated += TileLayerUpdated;

            /// Create the controls
            foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerStrip))
            {
                // Each strip control is assigned to the path-lock function for the same strip
                // regular on the audio server. Its display changes drive the lock map.
                var currentLockControl = new EventAssignerControl("PathLockFunctions.PathLockedCtrl",
                    AssignerRegularity.PerStrip, regular, 0);
                currentLockControl.DisplayChanged += LockPathCtrl_DisplayChanged;
                Assigner.TheAssigner.AssignByName(currentLockControl, "PathLockFunctions.PathLockedFunc",
                    AssignerRegularity.PerStrip, regular, 0, AssignerFunctionLocation.AudioServer);

                lockControls.Add(regular, currentLockControl);
            }

            /// Add a level of Interp commands for debugging
            CmdLevel baseCmdLevel = new CmdLevel("PathLock", "Path Lock manager commands");
            baseCmdLevel.AddCmd(new Cmd("List", "Lists the strip indexes and the regularity/regular stored", ListCmd));
            baseCmdLevel.AddCmd(new Cmd("Lock", "Lock strip with specific index ",
                LockCmd, new MandatoryArgument("Strip", "Strip index to lock"),
                new OptionalArgument("Regularity", "Regularity to lock"),
                new OptionalArgument("Regular", "Regular to lock")));
            baseCmdLevel.AddCmd(new Cmd("Unlock", "Unlock strip with specific index",
                UnlockCmd, new MandatoryArgument("Strip", "Strip index to unlock")));
            baseCmdLevel.AddCmd(new Cmd("LockAll", "Locks all strips", LockAllCmd));
            baseCmdLevel.AddCmd(new Cmd("UnlockAll", "Unlocks all strips", UnlockAllCmd));
            baseCmdLevel.AddCmd(new Cmd("LockTest", "Locks every 5th strip", LockTestCmd));
            Singleton<Interp>.Instance.AddCmd(baseCmdLevel);
        }

        private void TileLayerUpdated(string layerName)
        {
            // Only names that start with the user layer metadata name followed by a space are
            // handled; every other layer is ignored.
            if (!layerName.StartsWith(LayerManager.s_userLayerMetadataName + " "))
                return;

            // The layer's activity is passed along as its bay, together with the layer name, to
            // PathLockLayerManager.
            int namedLayersActivity = Singleton<LayerManager>.Instance.SearchActivity(layerName);
            Singleton<PathLockLayerManager>.Instance.AddOrUpdatePathLockLayerForBay(layerName, namedLayersActivity);
        }

        private void LockPathCtrl_DisplayChanged(object sender, ValueEventArgs args)
        {
            RegularityRegularValueEventArgs pathArgs = args as RegularityRegularValueEventArgs;
            EventAssignerControl sourceCtrl = sender as EventAssignerControl;

            // Both the argument type and the sender type are required. If either is wrong, an
            // assertion fires and the change is dropped.
            if (pathArgs == null || sourceCtrl == null)
            {
                PriroraAssert.Assert(false, $"lockPathCtrl_DisplayChanged got pathArgs {pathArgs}, sourceCtrl {sourceCtrl}");
                return;
            }

            // The strip is taken from the control's regular rather than from the arguments,
            // because the arguments carry the locked path.
            int strip = sourceCtrl.Regular;

            if (!IsValidStrip(strip))
                return;

            // Example: (PerChan, 5) counts as locked and (NotSet, 0) counts as unlocked. A
            // difference in either field is enough to count as locked.
            bool isLocked = pathArgs.Regularity != unlockedValue.Regularity
                        || pathArgs.Regular != unlockedValue.Regular;

            if (isLocked)
            {
                /// If it's not (0,0), add it to the array
                lockedPaths[strip] = new RegularAndRegularity(pathArgs.Regularity, pathArgs.Regular);
            }
            else
            {
                /// Otherwise, remove it
                lockedPaths.Remove(strip);
            }

            // The map is updated before listeners are told, so a listener that calls IsStripLocked
            // sees the new state. Copying the delegate to a local means a concurrent remove cannot
            // leave it null between the check and the call.
            OnPathLock locked = onPathLock;
            if (locked != null)
            {
                locked(strip, isLocked);
            }
        }

        private bool IsValidStrip(int strip)
        {
            return strip >= AssignerRegularityHelper.Min(AssignerRegularity.PerStrip)
                && strip <= AssignerRegularityHelper.Max(AssignerRegularity.PerStrip);
        }

        /// Is a surface strip locked to *anything*
        public bool IsStripLocked(int stripRegular)
        {
            if (!IsValidStrip(stripRegular))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Trying to check lock state of invalid strip {0}", stripRegular);
                return false;
            }
            // A strip counts as locked only if it has an entry and that entry is not the unlocked
            // pair.
            return lockedPaths.TryGetValue(stripRegular, out RegularAndRegularity lockedValue)
                   && (lockedValue.Regularity != unlockedValue.Regularity
                       || lockedValue.Regular != unlockedValue.Regular);
        }

        /// Add a lock strip to path mapping to the current path lock array
        public void LockStripToPath(int stripRegular, AssignerRegularity lockPathRegularity, int lockPathRegular)
        {
            if (!IsValidStrip(stripRegular))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Trying to lock invalid strip {0} to {1} {2}", stripRegular, lockPathRegularity, lockPathRegular);
                return;
            }

            trace.TraceEvent(TraceEventType.Information, 0, "PLM: Locking {0} to {1} {2}", stripRegular, lockPathRegularity, lockPathRegular);
            var newValue = new RegularityRegularValueEventArgs(lockPathRegularity, lockPathRegular);

            // lockedPaths is not changed here. It changes in LockPathCtrl_DisplayChanged when this
            // control's display changes.
            lockControls[stripRegular].Send(newValue);
        }

        /// Set a strip back to normal
        public void UnlockStrip(int stripRegular)
        {
            if (!IsValidStrip(stripRegular))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Trying to unlock invalid strip {0}", stripRegular);
                return;
            }

            trace.TraceEvent(TraceEventType.Information, 0, "PLM: Unlocking {0}", stripRegular);
            lockControls[stripRegular].Send(unlockedValue);
        }

        public bool GetLockedPath(int indexIntoLayer, int bayRegular, out AssignerRegularity lockedPathRegularity, out int lockedPathRegular)
        {
            // Bay regulars outside the PerBay range fall through to the not-locked result at the
            // end.
            if (bayRegular >= AssignerRegularityHelper.Min(AssignerRegularity.PerBay)
                && bayRegular <= AssignerRegularityHelper.Max(AssignerRegularity.PerBay))
            {
                // Only the position within a 12-strip page is used. Example: index 14 in bay 2
                // gives screen strip 2, offset 12 and surface strip 15.
                int screenStrip = indexIntoLayer % 12;
                int stripOffsetFromBayRegular = GetStripOffsetFromBayRegular(bayRegular);
                int surfaceStrip = screenStrip + stripOffsetFromBayRegular + 1; // +1 because regular is 1-based

                if (!IsStripLocked(surfaceStrip))
                {
                    lockedPathRegularity = AssignerRegularity.NotSet;
                    lockedPathRegular = 0;

                    return false;
                }

                // If the entry is missing here, the method falls through to the not-locked result
                // below.
                if (lockedPaths.TryGetValue(surfaceStrip, out RegularAndRegularity value))
                {
                    lockedPathRegularity = value.Regularity;
                    lockedPathRegular = value.Regular;
                    return true;
                }
            }

            lockedPathRegularity = AssignerRegularity.NotSet;
            lockedPathRegular = 0;
            return false;
        }

        #region Helpers

        /// This returns a 0 based offset!!
        public static int GetStripOffsetFromBayRegular(int bayRegular)
        {
            // Example: bay 1 gives 0 and bay 3 gives 24.
            return (bayRegular - 1) * 12;
        }
        /// This converts a 1 based strip regular into a 1 based bay regular!
        public static int GetBayRegularFromStripRegular(int stripRegular)
        {
            // Integer division puts strips 1–12 in bay 1 and strips 13–24 in bay 2. For example,
            // strip 12 gives (11/12)+1 = 1.
            return ((stripRegular - 1) / 12) + 1;
        }

        #endregion Helpers

        #region interp commands

        /// <summary>
        /// The strip is required and range-checked here, before LockStripToPath is called, so a bad
        /// index prints a console message rather than only a trace.
        /// </summary>
        private void LockCmd(UserArgumentValues args)
        {
            if (!args.GetInt32ValueForArgument("Strip", out int strip))
            {
                System.Console.WriteLine("Invalid arguments");
                return;
            }

            if (strip < AssignerRegularityHelper.Min(AssignerRegularity.PerStrip)
                || strip > AssignerRegularityHelper.Max(AssignerRegularity.PerStrip))
            {
                System.Console.WriteLine("Invalid strip {0}", strip);
                return;
            }

            AssignerRegularity regularity = unlockedValue.Regularity;
            int regular = unlockedValue.Regular;

            // Both Regularity and Regular must be given for either to be used. If either is
            // absent, the pair stays at the unlocked value, and that value is what the strip is
            // sent.
            if (args.ArgumentIsPresent("Regularity")
                && args.ArgumentIsPresent("Regular"))
            {
                // A value that does not parse is reported and nothing is sent to the strip.
                if (!args.GetEnumValueForArgument("Regularity", out regularity)
                    || !args.GetInt32ValueForArgument("Regular", out regular))
                {
                    System.Console.WriteLine("Invalid arguments");
                    return;
                }
            }

            LockStripToPath(strip, regularity, regular);
        }

        private void UnlockCmd(UserArgumentValues args)
        {
            if (!args.GetInt32ValueForArgument("Strip", out int strip))
            {
                System.Console.WriteLine("Invalid arguments");
                return;
            }

            if (strip < AssignerRegularityHelper.Min(AssignerRegularity.PerStrip)
                || strip > AssignerRegularityHelper.Max(AssignerRegularity.PerStrip))
            {
                System.Console.WriteLine("Invalid strip {0}", strip);
                return;
            }

            UnlockStrip(strip);
        }

        /// <summary>
        /// Prints lockedPaths, so it shows only strips whose control display changes have been
        /// recorded.
        /// </summary>
        private void ListCmd()
        {
            Console.WriteLine("Listing locked Paths");
            foreach (KeyValuePair<int, RegularAndRegularity> plmListedValue in lockedPaths)
            {
                System.Console.WriteLine("Strip {0} has regularity {1} {2}", plmListedValue.Key, plmListedValue.Value.Regularity, plmListedValue.Value.Regular);
            }
            System.Console.WriteLine("Done.");
        }

        private void LockAllCmd()
        {
            foreach (int strip in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerStrip))
            {
                // Every strip is sent (PerChan, 1). The list printed afterwards shows the map as
                // it stands at that point.
                LockStripToPath(strip, AssignerRegularity.PerChan, 1);
            }
            ListCmd();
        }

        private void UnlockAllCmd()
        {
            foreach (int strip in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerStrip))
            {
                UnlockStrip(strip);
            }
            ListCmd();
        }

        private void LockTestCmd()
        {
            // Steps by 5 from the lowest strip regular. If that regular is 1, strips 1, 6, 11 and
            // so on are locked.
            for (int strip = AssignerRegularityHelper.Min(AssignerRegularity.PerStrip);
                strip <= AssignerRegularityHelper.Max(AssignerRegularity.PerStrip);
                strip += 5)
            {
                LockStripToPath(strip, AssignerRegularity.PerChan, 1);
            }
            ListCmd();
        }

        #endregion interp commands
    }
}

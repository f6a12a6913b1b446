/*
 * Defines path-live settings that are each built from three generic parts: an assigner, snapshot
 * storage drawing on the BitmapManager's ExitPackage, and no grouping. ProcessEventArgs looks up
 * the path named by its current regularity and regular value and keeps exactly one InUseChanged
 * subscription on it. When that path stops being in use outside a reformat, the value is reset to
 * the shared NotSet default. SymbolType holds an integer set and asks the manager to refresh on
 * each update. ActivatorLoader holds a boolean and runs a caller-supplied action on each update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using AudioServer;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer
{
    #region PathLive

    /// <summary>
    /// Common base for Source and Destination Path Selection
    /// </summary>
    abstract class ProcessEventArgs
        : RegularityRegularGenericFunction
    {
        /// <summary>
        /// Supplied by the constructor; its ExitPackage backs snapshot storage, and subclasses call
        /// it after each update.
        /// </summary>
        protected readonly BitmapManager syncObjectInitialized;
        protected readonly Int32 previousWindow;

        /// <summary>
        /// One shared default of NotSet and 0. It serves as the initial value and as the reset
        /// value, and UpdateHardware treats its regularity as meaning no path.
        /// </summary>
        static public readonly RegularityRegularValueEventArgs manager =
            new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0);

        /// <summary>
        /// Guards the swap of fontCollection together with the matching handler subscribe and
        /// unsubscribe.
        /// </summary>
        private readonly object managerCache = new object();

        private Path fontCollection = null; // for semi-permanent tracking of PathInUseChanged

        protected ProcessEventArgs(string nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords,
            string[] activeNames,
            BitmapManager colorEnabled, IEnumerable<AssignerRegularity> reasonInstance)
            : base(manager, reasonInstance)
        {
            syncObjectInitialized = colorEnabled;
            previousWindow = activeKeywords;

            // set functions from generic template
            SetFunctions(
                new RegularityRegularGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, this),
                new SnapshotStorageGenericStorage(this, colorEnabled.ExitPackage),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            var o = CurrentRegularityRegularValue;
            var regularity = o.Regularity;
            var regular = o.Regular;
            // A value whose regularity is NotSet skips the lookup, so path is null and any earlier
            // subscription gets dropped below.
            var path = regularity == manager.Regularity
                ? null
                : DiskLoader.IncreaseProject.FindPath(regularity, regular);

            lock (managerCache)
            {
                // Nothing changes when the same path is selected again, so repeated updates leave
                // the single subscription in place.
                if (path != fontCollection)
                {
                    if (fontCollection != null)
                    {
                        fontCollection.InUseChanged -= CleanProcess;
                    }
                    if (path != null)
                    {
                        // Removing an absent handler does nothing in C# events, so this
                        // remove-then-add leaves at most one subscription even if the handler was
                        // already attached.
                        path.InUseChanged -= CleanProcess; //just in case
                        path.InUseChanged += CleanProcess;
                    }

                    fontCollection = path;
                }
            }
        }

        void CleanProcess(object nameToken, EventArgs reasonCount)
        {
            // Reads the field once, outside the lock, so the null check and the InUse check act on
            // the same instance.
            var arg0 = fontCollection;
            if (arg0 != null)
            {
                if (reasonCount is Path.InUseChangedEventArgs args)
                {
                    // Resets only when the tracked path is no longer in use and the change is not
                    // a reformat. For example, InUse false with ReFormat true keeps the selection.
                    if (!arg0.InUse && !args.ReFormat)
                    {
                        this.SetValue(manager, false);
                    }
                }
                else
                {
                    // Any other event-args type is reported through an assertion that includes the
                    // type name, and the value is left unchanged.
                    PriroraAssert.Assert(false, "PathLiveAssignementFunction InUseChanged callback called with unsupported args " +
                                            reasonCount.GetType());
                }
            }
        }
    }

    #endregion

    #region PathLive
    class SymbolType : IntHashSetGenericFunction
    {
        readonly BitmapManager syncObjectInitialized;

        static readonly string[] nextUri = new string[]
        {
            "Tags",
            "Path Live Source Tags"
        };

        /// <summary>
        /// A single static empty set is the initial value for every SymbolType instance.
        /// </summary>
        static readonly IntHashSetValueEventArgs logEnabled =
            new IntHashSetValueEventArgs(new HashSet<Int32>());

        /// <summary>
        /// Casts CurrentValue, so it assumes the current value is always an
        /// IntHashSetValueEventArgs.
        /// </summary>
        public HashSet<Int32> ShowRegistry => ((IntHashSetValueEventArgs)CurrentValue).IntHashSetValue;

        public SymbolType(string nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords,
            BitmapManager activeNames)
            : base(logEnabled)
        {
            syncObjectInitialized = activeNames;

            // set functions from generic template
            SetFunctions(
                new IntHashSetGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this),
                new SnapshotStorageGenericStorage(this, activeNames.ExitPackage),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Does not call the base implementation; the only reaction to a change is the refresh.
        /// </summary>
        protected override void UpdateHardware()
        {
            //refresh filter
            syncObjectInitialized.ExtractControl();
        }
    }
    #endregion

    #region EditMode
    class ActivatorLoader : BoolGenericFunction
    {
        /// <summary>
        /// Invoked on every update, so the constructor argument must not be null.
        /// </summary>
        readonly Action namesSet;

        /// <summary>
        /// The switch starts as False.
        /// </summary>
        static readonly BoolValueEventArgs logEnabled = BoolValueEventArgs.False;

        public ActivatorLoader(string nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords,
            string[] activeNames,
            BitmapManager colorEnabled, Action reasonInstance)
            : base(logEnabled)
        {
            namesSet = reasonInstance;
            SetFunctions(
                new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, this),
                new SnapshotStorageGenericStorage(this, colorEnabled.ExitPackage),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            namesSet.Invoke();
        }
    }
    #endregion
}

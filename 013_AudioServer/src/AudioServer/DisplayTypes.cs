/*
 * Binds named assigner controls, identified by name, address, port and tag, to owning objects.
 * Most classes pass an initial value to their base, register an assigner function, a storage
 * function and a grouping function through SetFunctions, and override UpdateHardware to call one
 * method on their owner. A value change therefore flows from the assigner into the function and
 * then on to the owner. XmlFileScope instead forwards one kind of input event straight to its
 * owner. ActionSite can be disabled and refuses values while invalid. DatabaseTree keeps a shared
 * list of instances, so a change on any of their paths rebuilds the option list.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
    /// <summary>
    /// Enum function that starts at Pre, is stored in snapshots for the given auto section, and can
    /// be linked through master/slave grouping.
    /// </summary>
    class FormFactory : EnumGenericFunction<FftOverlaySectionFeedPoint> {
        private readonly ImageConverter _owner;

        private const FftOverlaySectionFeedPoint DefaultValue = FftOverlaySectionFeedPoint.Pre;

        public FormFactory (string name, AssignerRegularity address, int port, int tag, ImageConverter owner, AutoSection autoSection)
            : base (outputInitialized, null, false) {

            _owner = owner;

            SetFunctions (new EnumGenericAssignerFunction<FftOverlaySectionFeedPoint> (name, address, port, tag,
                StandardLegends.InLegends,
                this,DisplayAs.DisplayAsEnum),
                          new SnapshotStorageGenericStorage (this, autoSection, null),
                          new LinkToMasterSlaveGenericGrouping (this));
        }

        /// <summary>
        /// Static initializers run before any instance constructor, so this value is ready when the
        /// constructor passes it to the base even though it is declared later.
        /// </summary>
        private static readonly EnumValueEventArgs<FftOverlaySectionFeedPoint> outputInitialized = EnumValueEventArgs<FftOverlaySectionFeedPoint>.GetEnumValueEventArgs(DefaultValue);

        /// <summary>
        /// Maps each feed point to a pair of text strings, and both entries of each pair are
        /// identical.
        /// </summary>
        public static readonly Dictionary<FftOverlaySectionFeedPoint, string[]> uriCount = new Dictionary<FftOverlaySectionFeedPoint, string[]> {
            {FftOverlaySectionFeedPoint.Pre, new[] {"Pre", "Pre"}},
            {FftOverlaySectionFeedPoint.Post, new[] {"Post", "Post"}},
        };

        /// <summary>
        /// Runs when the value must reach the hardware, and the owner does the work in
        /// ExtractAddin.
        /// </summary>
        protected override void UpdateHardware () {
            _owner.ExtractAddin ();
        }
    }
    class XmlFileScope : DisableableAssignerFunction {
        private readonly ConditionLoader _owner;

        public XmlFileScope (string name, AssignerRegularity address, int port, int tag, ConditionLoader owner) :
            base (name, address, port, tag, DisplayAs.DisplayAsEnum, null, InputValidity.InputValid,
                  OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown) {
            _owner = owner;
        }

        /// <summary>
        /// Only FftOverlayControllerRegRegTypeValueEventArgs is acted on, passing its three fields
        /// to the owner, and any other event type is ignored without error.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            var controllerRegTypeEvent = e as FftOverlayControllerRegRegTypeValueEventArgs;
            if (controllerRegTypeEvent != null)
            {
                _owner.DetachOutline(controllerRegTypeEvent.Regularity,
                    controllerRegTypeEvent.Regular,
                                              controllerRegTypeEvent.Type);
            }
        }
    }
    class ActionSite:IntercancellingBoolGenericFunction {
        readonly ImageConverter _owner;
        private bool _valid;

        static readonly BoolValueEventArgs OffValue = BoolValueEventArgs.False;

        /// <summary>
        /// Joins an intercancel set with false as its off value and starts out valid.
        /// </summary>
        public ActionSite (string name, AssignerRegularity address, int port, int tag, IntercancelSet cancelSet, ImageConverter owner)
            : base (cancelSet, OffValue) {
            _owner = owner;
            _valid = true;
            SetFunctions (new SwitchGenericAssignerFunction (name, address, port, tag,
               new[] {"Sl", "Sel", "Select"},
               this),
                          new SnapshotStorageGenericStorage (this, AutoSection.NotSet, null),
                          new LinkToMasterSlaveGenericGrouping (this));
        }

        /// <summary>
        /// Removing validity while the switch is on first forces it off, so it never stays on while
        /// invalid. The new validity is then stored and pushed to the assigner function, and the
        /// cast throws if that function is not a DisableableAssignerFunction.
        /// </summary>
        public void OrderPath (bool valid) {
            if (CurrentBoolValue.BoolValue && !valid) {
                SetValue (BoolValueEventArgs.False, false, 0);
            }
            _valid = valid;
            ((DisableableAssignerFunction) GenericAssignerFunction).SetValidity (valid);
        }

        /// <summary>
        /// Values that arrive while invalid are dropped, not queued: after OrderPath(false), an
        /// incoming true leaves the switch off.
        /// </summary>
        public void ViewMenu (ValueEventArgs e) {
            if (_valid) {
                SetValue (e, false, 0);
            }
        }

        protected override void UpdateHardware () {
            _owner.AttachDialog ();
        }
    }
    class XmlFileProvider : EnumGenericFunction<FftAnalyserSpeed> {
        /// <summary>
        /// default on an enum is its zero value, whichever member that is.
        /// </summary>
        private const FftAnalyserSpeed DefaultValue = default (FftAnalyserSpeed);

        private readonly ConditionLoader _owner;

        private static readonly EnumValueEventArgs<FftAnalyserSpeed> outputInitialized = EnumValueEventArgs<FftAnalyserSpeed>.GetEnumValueEventArgs(DefaultValue);

        public XmlFileProvider (string name, AssignerRegularity address, int port, int tag, ConditionLoader owner)
            : base (outputInitialized, null, false) {
            _owner = owner;
            // Stored in the show file as path processing rather than in snapshots.
            SetFunctions (
               new EnumGenericAssignerFunction<FftAnalyserSpeed> (name, address, port, tag, StandardLegends.SpeedLegends, this),
               new ShowfileStorageGenericStorage (this, GenericStorageProjectItemType.PathProcessing),
               new LinkToMasterSlaveGenericGrouping (this));
        }

        protected override void UpdateHardware () {
            ConditionLoader.nameToken.TraceEvent (TraceEventType.Verbose, 0, "FftAnalyserOverlaySpeedFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
            _owner.CopyControl ();
        }
    }
    class DatabaseTree : OptionsEventArgs {
        private readonly PathFormatter _path;

        /// <summary>
        /// Shared by every instance: the constructor adds each new one, and UpdateMenu reads all of
        /// them.
        /// </summary>
        private static readonly List<DatabaseTree> Instances = new List<DatabaseTree> ();

        public DatabaseTree (AssignerRegularity address, int port, bool flag)
            : base (address, port, true, flag) {
            // Each instance connects its own path for the address and port and rebuilds the option
            // list whenever that path's values are set.
            _path = DiskLoader.IncreaseProject.ConnectPath (address, port);
            _path.valuesSet += UpdateMenu;

            Instances.Add (this);
        }

        /// <summary>
        /// Publishes only this instance's own path.
        /// </summary>
        protected override IEnumerable<PathFormatter> PublishQueue () {
            yield return _path;
        }

        /// <summary>
        /// Collects the non-null formats of all instances' paths into a set, so duplicates count
        /// once. For three paths returning A, A and null, ViewAddin becomes a one-element array
        /// holding A, and the array order follows the set's enumeration.
        /// </summary>
        private void UpdateMenu (PathFormatter obj) {
            var group = new HashSet<Format> ();

            foreach (PathFormatter path in Instances.Select (t => t._path)) {
                var format = path.SearchDatabase ();
                if (format != null) {
                    group.Add (format);
                }
            }

            ViewAddin = group.ToArray ();

            // Re-evaluate the full path mappings (must be after updating name table above)
            ClearPath ();
        }
    }
    /// <summary>
    /// Off-by-default switch stored in snapshots under the owner's auto section and kept out of any
    /// grouping. A change is forwarded to the owner's ReducePlugin.
    /// </summary>
    class AspectDictionary:BoolGenericFunction {
        private readonly PageLayout _owner;

        private static readonly BoolValueEventArgs outputInitialized = BoolValueEventArgs.False;

        public AspectDictionary (string name, AssignerRegularity address, int port, int tag, PageLayout owner)
            : base (outputInitialized, false) {
            _owner = owner;

            SetFunctions (
               new SwitchGenericAssignerFunction (name, address, port, tag,
                   new[] {"AOff", "Auto-Off"},
                   this),
               new SnapshotStorageGenericStorage (this, owner.AutoSection, null),
               new NoGenericGrouping (this));
        }

        protected override void UpdateHardware () {
            _owner.ReducePlugin ();
        }
    }
    /// <summary>
    /// Same pattern as AspectDictionary, but a change is forwarded to the owner's DisposeAssembly.
    /// </summary>
    class ControlLayout:BoolGenericFunction {
        private readonly PageLayout _owner;

        private static readonly BoolValueEventArgs outputInitialized = BoolValueEventArgs.False;

        public ControlLayout (string name, AssignerRegularity address, int port, int tag, PageLayout owner)
            : base (outputInitialized, false) {
            _owner = owner;

            SetFunctions (
               new SwitchGenericAssignerFunction (name, address, port, tag,
                   new[] {"ON", "AFV ON"},
                   this),
               new SnapshotStorageGenericStorage (this, owner.AutoSection, null),
               new NoGenericGrouping (this));
        }

        protected override void UpdateHardware () {
            _owner.DisposeAssembly ();
        }
    }
    /// <summary>
    /// Same pattern, with a change forwarded to the owner's LoadView.
    /// </summary>
    class DiskInvoker:BoolGenericFunction {
        private readonly PageLayout _owner;

        private static readonly BoolValueEventArgs outputInitialized = BoolValueEventArgs.False;

        public DiskInvoker (string name, AssignerRegularity address, int port, int tag, PageLayout owner)
            : base (outputInitialized, false) {
            _owner = owner;

            SetFunctions (
               new SwitchGenericAssignerFunction (name, address, port, tag,
                   new[] {"Set", "Set On dB"},
                   this),
               new SnapshotStorageGenericStorage (this, owner.AutoSection, null),
               new NoGenericGrouping (this));
        }

        protected override void UpdateHardware () {
            _owner.LoadView ();
        }
    }
    /// <summary>
    /// Same pattern, with a change forwarded to the owner's TestPath.
    /// </summary>
    class SelectionList:BoolGenericFunction {
        private readonly PageLayout _owner;

        private static readonly BoolValueEventArgs outputInitialized = BoolValueEventArgs.False;

        public SelectionList (string name, AssignerRegularity address, int port, int tag, PageLayout owner)
            : base (outputInitialized, false) {
            _owner = owner;

            SetFunctions (
               new SwitchGenericAssignerFunction (name, address, port, tag,
                   new[] {"On O", "ON Only"},
                   this),
               new SnapshotStorageGenericStorage (this, owner.AutoSection, null),
               new NoGenericGrouping (this));
        }

        protected override void UpdateHardware () {
            _owner.TestPath ();
        }
    }
}

/*
 * Defines six assigner functions, each holding a GroupResolver and forwarding every hardware
 * update to one method of that resolver. Four are boolean switches starting false, one is a
 * real-valued knob starting at 0.0, and one carries a FormatIdValueEventArgs value supplied by its
 * caller. They differ mainly in storage: showfile storage under the Misc item type, snapshot
 * storage keyed by the resolver's AutoSection, or no storage at all. None of them takes part in
 * grouping, since each passes a NoGenericGrouping. Each class sets its resolver field before
 * calling SetFunctions, so the field is in place before any update can reach it.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioServer
{
    // G Series SAT: PHASE ONLY auto solo
    // <summary>
    // This assigner function controls the engagement of the PHASE ONLY auto solo reference
    /// on the StereoIdentSolo addin
    // </summary>
    internal class ContextDesigner : BoolGenericFunction
    {
        /// <summary>
        /// Default value handed to the base constructor; it is static, so every instance starts
        /// from the same object.
        /// </summary>
        static readonly BoolValueEventArgs Codectypes = BoolValueEventArgs.False;
        /// <summary>
        /// Label strings handed to the switch assigner.
        /// </summary>
        static readonly string[] HeaderList = { "AuSo", "Auto Solo" };
        /// <summary>
        /// Resolver that receives this function's hardware updates; it comes from the constructor's
        /// activeNames argument.
        /// </summary>
        private readonly GroupResolver valuesToken;

        #region Constructors
        public ContextDesigner(string nameToken, NetworkTypes.AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, GroupResolver activeNames)
            : base(Codectypes)
        {
            valuesToken = activeNames;
            // Stored with the showfile under the Misc item type, not per snapshot.
            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, HeaderList, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc), new NoGenericGrouping(this));
        }
        #endregion
        #region Private Methods
        private void DeployAssistant()
        {
        }
        #endregion
        protected override void UpdateHardware()
        {
            // Each hardware update is forwarded to the resolver and does nothing else here.
            valuesToken.ShowActivity();
        }
    }

    // <summary>
    // This assigner function controls the engagement of the auto split mix process on the StereoIdentSplit addin
    // </summary>
    internal class DeploymentInfo : BoolGenericFunction
    {
        static readonly BoolValueEventArgs Codectypes = BoolValueEventArgs.False;
        static readonly string[] HeaderList = { "AuSp", "Auto Split" };
        private readonly GroupResolver valuesToken;

        #region Constructors
        public DeploymentInfo(string nameToken, NetworkTypes.AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, GroupResolver activeNames)
            : base(Codectypes)
        {
            valuesToken = activeNames;
            // Snapshot storage takes its section from activeNames.AutoSection, so the resolver
            // passed in decides where this state is kept.
            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, HeaderList, this), new SnapshotStorageGenericStorage(this, activeNames.AutoSection), new NoGenericGrouping(this));
        }
        #endregion
        #region Private Methods
        private void DeployAssistant()
        {
        }
        #endregion
        protected override void UpdateHardware()
        {
            // Each hardware update is forwarded to the resolver and does nothing else here.
            valuesToken.ReduceDockingPane();
        }
    }

    // <summary>
    // This assigner function controls the cut state of the stereo identification generator and the split processing block
    // </summary>
    internal class PageSite : BoolGenericFunction
    {
        static readonly BoolValueEventArgs Codectypes = BoolValueEventArgs.False;
        static readonly string[] HeaderList = { "Cut", "Cut State" };
        private readonly GroupResolver valuesToken;

        #region Constructors
        public PageSite(string nameToken, NetworkTypes.AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, GroupResolver activeNames)
            : base(Codectypes)
        {
            valuesToken = activeNames;
            // Uses NoGenericStorage; FileType is the only other function in this file that also
            // has no storage object.
            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, HeaderList, this), new NoGenericStorage(this), new NoGenericGrouping(this));
        }
        #endregion
        #region Private Methods
        private void DeployAssistant()
        {
        }
        #endregion
        protected override void UpdateHardware()
        {
            // Each hardware update is forwarded to the resolver and does nothing else here.
            valuesToken.OpenConfig();
        }

    }

    // <summary>
    // This assigner function controls the level of the confidence monitor dim speaker module
    // </summary>
    internal class OptionsTree : RealGenericFunction
    {
        static readonly RealValueEventArgs Codectypes = new RealValueEventArgs(0.0); // 0.0 dB
        static readonly string[] HeaderList = { "Dim", "Dim Level" };
        private readonly GroupResolver valuesToken;

        #region Constructors
        public OptionsTree(string nameToken, NetworkTypes.AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, GroupResolver activeNames)
            : base(Codectypes, -40.0, 0.0, double.NaN, double.NaN, false)
        {
            valuesToken = activeNames;
            // The knob is shown as a meter on a linear scale with unknown display units and the
            // Offset link behaviour; it is stored with the showfile under Misc.
            SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, NetworkTypes.DisplayAs.DisplayAsMeter, HeaderList, this, false, NetworkTypes.ScaleType.Linear, double.NaN, double.NaN, 1.0, NetworkTypes.DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Offset), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc), new NoGenericGrouping(this));
        }
        #endregion
        #region Private Methods
        private void DeployAssistant()
        {
        }
        #endregion
        protected override void UpdateHardware()
        {
            // Each hardware update is forwarded to the resolver and does nothing else here.
            valuesToken.IncreaseDeployment();
        }
    }

    // <summary>
    // This assigner function controls the dim mute state for the junction confidence monitor
    // </summary>
    internal class FileType : BoolGenericFunction
    {
        static readonly BoolValueEventArgs Codectypes = BoolValueEventArgs.False;
        static readonly string[] HeaderList = { "Dim", "Dim State" };
        private readonly GroupResolver valuesToken;

        #region Constructors
        public FileType(string nameToken, NetworkTypes.AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, GroupResolver activeNames)
             : base(Codectypes)
        {
            valuesToken = activeNames;
            // Like PageSite, uses NoGenericStorage and NoGenericGrouping.
            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, HeaderList, this), new NoGenericStorage(this), new NoGenericGrouping(this));
        }
        #endregion
        #region Private Methods
        private void DeployAssistant()
        {
        }
        #endregion
        protected override void UpdateHardware()
        {
            // Each hardware update is forwarded to the resolver and does nothing else here.
            valuesToken.CloneEditor();
        }
    }
    /// <summary>
    /// DeviceLoader
    /// This assigner controls the MixMinus source on GLT8, GLS4 and GLS8.
    /// This assigner has values of type FormatIdValueEventArgs.
    /// FormatIdValue of 0 represents mix A and 1 represents mixB (Fv2 and later).
    /// </summary>
    internal class DeviceLoader : GenericFunction
    {
        #region Constructors
        private readonly GroupResolver valuesToken;
        /// <summary>
        /// Unlike the other functions here, the initial value comes from the caller (activeNames)
        /// instead of a static default, and the resolver arrives as colorEnabled.
        /// </summary>
        public DeviceLoader(string nameToken, NetworkTypes.AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, NetworkTypes.FormatIdValueEventArgs activeNames, GroupResolver colorEnabled)
            : base(activeNames)
        {
            valuesToken = colorEnabled;
            // Uses a PackageList as its assigner rather than a switch or knob, with showfile
            // storage under Misc.
            SetFunctions(new PackageList(nameToken, reasonCount, syncObjectLength, activeKeywords, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc), new NoGenericGrouping(this));
        }
        #endregion
        public NetworkTypes.FormatIdValueEventArgs ExitSolution
        {
            // The explicit cast throws InvalidCastException if CurrentValue holds another non-null
            // type.
            get { return (NetworkTypes.FormatIdValueEventArgs)CurrentValue; }
        }
        protected override void UpdateHardware()
        {
            // Each hardware update is forwarded to the resolver and does nothing else here.
            valuesToken.OrderDevice();
        }
    }

}

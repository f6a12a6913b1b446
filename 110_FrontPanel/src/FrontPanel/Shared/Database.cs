using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    /// <summary>
    /// A "Generic" function showing the query state as text.
    /// </summary>
    internal class QueryStateGenericFunction : TextGenericFunction
    {
        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryStateGenericFunction"/> class, setting its subsidiary functions.
        /// </summary>
        public QueryStateGenericFunction(string name, AssignerRegularity regularity, int regular, int index, string initialText)
            : base(new TextValueEventArgs(initialText))
        {
            // Query state has no storage and no grouping, so its text is not kept with a showfile.
            SetFunctions(new TextGenericAssignerFunction(name, regularity, regular, index, new[] {"QryS", "Query State"}, this), new NoGenericStorage(this), new NoGenericGrouping(this));
        }

        #endregion

        #region Updating Hardware

        /// <summary>
        /// Required by generic function; there is nothing to send to the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Do nothing.
        }

        #endregion
    }

    /// <summary>
    /// A "Generic" function selecting the query mode.
    /// </summary>
    internal class QueryModeGenericFunction : EnumGenericFunction<QueryMode>
    {
        #region Fields

        private AssignerRegularity pathType;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryModeGenericFunction"/> class, setting its subsidiary functions.
        /// </summary>
        public QueryModeGenericFunction(string name, AssignerRegularity regularity, int regular, int index, EnumValueEventArgs<QueryMode> initialValue, AssignerRegularity pathType)
            : base(initialValue)
        {
            PathType = pathType;
            // Query mode is stored with the showfile, so a loaded showfile reapplies it through
            // UpdateHardware.
            SetFunctions(new EnumGenericAssignerFunction<QueryMode>(name, regularity, regular, index, new[] {"Mode", "Query Mode"}, this), new ShowfileStorageGenericStorage(this), new NoGenericGrouping(this));
        }

        #endregion

        #region Properties

        public AssignerRegularity PathType
        {
            get
            {
                return pathType;
            }
            private set => pathType = value;
        }
        #endregion

        #region Updating Hardware

        /// <summary>
        /// Apply the query mode to the paths of this type and their dry counterparts.  Required by generic function.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The mode always applies to both the path type and its dry counterpart, unlike
            // ShowModeGenericFunction, which checks HasDryPaths first.
            var dryPathType = AssignerRegularityHelper.ToDry(PathType);

            // Any active query is cleared before the mode changes.
            Singleton<QueryManager>.Instance.Unquery();

            Singleton<QueryManager>.Instance.SetQueryMode(PathType, CurrentEnumValue.EnumValue);
            Singleton<QueryManager>.Instance.SetQueryMode(dryPathType, CurrentEnumValue.EnumValue);
        }

        #endregion
    }

    /// <summary>
    /// A "Generic" function selecting the show mode.
    /// </summary>
    internal class ShowModeGenericFunction : EnumGenericFunction<ShowMode>
    {
        #region Fields

        private AssignerRegularity pathType;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="ShowModeGenericFunction"/> class, setting its subsidiary functions.
        /// </summary>
        public ShowModeGenericFunction(string name, AssignerRegularity regularity, int regular, int index, EnumValueEventArgs<ShowMode> initialValue, AssignerRegularity pathType)
            : base(initialValue)
        {
            PathType = pathType;
            SetFunctions(new EnumGenericAssignerFunction<ShowMode>(name, regularity, regular, index, new[] {"Mode", "Show Mode"}, this), new ShowfileStorageGenericStorage(this), new NoGenericGrouping(this));
        }

        #endregion

        #region Properties

        public AssignerRegularity PathType
        {
            get
            {
                return pathType;
            }
            private set => pathType = value;
        }
        #endregion

        #region Updating Hardware

        /// <summary>
        /// Apply the show mode to the paths of this type, and to their dry counterparts where present.  Required by generic function.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Any active query is cleared before the show mode changes.
            Singleton<QueryManager>.Instance.Unquery();

            Singleton<QueryManager>.Instance.SetShowMode(PathType, CurrentEnumValue.EnumValue);

            // The dry counterpart is updated only when the console has dry paths.
            if (Options.Options.HasDryPaths)
            {
                var dryPathType = AssignerRegularityHelper.ToDry(PathType);
                Singleton<QueryManager>.Instance.SetShowMode(dryPathType, CurrentEnumValue.EnumValue);
            }
        }

        #endregion
    }

    /// <summary>
    /// A "Generic" switch turning follow-active on or off.
    /// </summary>
    internal class FollowActiveGenericFunction : BoolGenericFunction
    {
        #region Fields

        /// <summary>
        /// Follow-active defaults to on, whereas follow defaults to off.
        /// </summary>
        private static readonly BoolValueEventArgs s_defaultValue = BoolValueEventArgs.True;
        private static readonly string[] s_legends = {"FwAc", "FollowActive"};
        private readonly SwitchFollowingSetup setup;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="FollowActiveGenericFunction"/> class, setting its subsidiary functions.
        /// </summary>
        public FollowActiveGenericFunction(string name, AssignerRegularity regularity, int regular, int index, SwitchFollowingSetup setup)
            : base(s_defaultValue)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, s_legends, this), new ShowfileStorageGenericStorage(this), new NoGenericGrouping(this));
            this.setup = setup;
        }

        #endregion

        #region Updating Hardware

        /// <summary>
        /// Inform the follow setup that the setting changed.  Required by generic function.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Every change is passed to the setup, which reads the current values itself.
            setup.FollowSetupChanged();
        }

        #endregion
    }

    /// <summary>
    /// A "Generic" switch turning follow on or off.
    /// </summary>
    internal class FollowGenericFunction : BoolGenericFunction
    {
        #region Fields

        private static readonly BoolValueEventArgs s_defaultValue = BoolValueEventArgs.False;
        private static readonly string[] s_legends = {"Flw", "Follow"};
        private readonly SwitchFollowingSetup setup;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="FollowGenericFunction"/> class, setting its subsidiary functions.
        /// </summary>
        public FollowGenericFunction(string name, AssignerRegularity regularity, int regular, int index, SwitchFollowingSetup setup)
                : base(s_defaultValue)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, s_legends, this), new ShowfileStorageGenericStorage(this), new NoGenericGrouping(this));
            this.setup = setup;
        }

        #endregion

        #region Updating Hardware

        /// <summary>
        /// Inform the follow setup that the setting changed.  Required by generic function.
        /// </summary>
        protected override void UpdateHardware()
        {
            setup.FollowSetupChanged();
        }

        #endregion
    }
}

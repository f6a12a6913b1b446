/*
 * Five small function classes, each tying one setting to a shared DeploymentContext. Each
 * constructor stores the context and then registers three collaborators with SetFunctions: an
 * assigner (switch, enum or knob), a snapshot storage bound to the context's AutoSection, and a
 * master/slave grouping. Each UpdateHardware override forwards to a different method on that same
 * context, so every instance built with one context acts on that one object. Three classes are
 * on/off settings, one picks an AmbisonicsTranscoderInputFormat, and one is a real-valued setting
 * with bounds -180 and 180.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    //======================================================================
    internal class TeltanexSite : BoolGenericFunction
    {
        #region --- Construction

        /// <summary>
        /// The base is given BoolValueEventArgs.False, so the setting's default is false.
        /// </summary>
        public TeltanexSite(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
            DeploymentContext activeNames) : base(BoolValueEventArgs.False, false)
        {
            // The context must be stored before SetFunctions, because the storage argument reads
            // rootUserData.AutoSection and would hit a null field if the order were swapped.
            rootUserData = activeNames;

            // The switch assigner receives this class's nextUri strings and a reference to this
            // function, alongside the four constructor parameters passed through unchanged.
            SetFunctions(
                new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords,
                                                  nextUri, this),
                new SnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        #endregion

        /// <summary>
        /// Forwards to DeploymentContext.DeployImage on the stored context.
        /// </summary>
        protected override void UpdateHardware()
        {
            rootUserData.DeployImage();
        }
        private readonly DeploymentContext rootUserData;
        /// <summary>
        /// Text strings handed to the switch assigner; each class keeps its own static set.
        /// </summary>
        private static readonly string[] nextUri = new[] { "InPh", "In-Phase" };
    }

    //----------------------------------------------------------------------
    internal class PartitionResolver : EnumGenericFunction<AmbisonicsTranscoderInputFormat>
    {
        #region --- Construction
        /// <summary>
        /// The shared static optionsToken is passed to the base, so the default selection is
        /// B_FORMAT_FRONT.
        /// </summary>
        public PartitionResolver(string nameToken, AssignerRegularity reasonCount, int syncObjectLength,
            int activeKeywords, DeploymentContext activeNames) : base(optionsToken)
        {
            rootUserData = activeNames;

// ReSharper disable RedundantCast - sometimes not ambiguos
            SetFunctions(
                new EnumGenericAssignerFunction<AmbisonicsTranscoderInputFormat>(nameToken, reasonCount, syncObjectLength,
                    activeKeywords, nextUri, this, (DisplayAs)DisplayAs.Diagnostic),
                new SnapshotStorageGenericStorage(this, rootUserData.AutoSection), 
                new LinkToMasterSlaveGenericGrouping(this));
// ReSharper restore RedundantCast
        }

        #endregion

        protected override void UpdateHardware()
        {
            // Unlike the switch-based classes, this one forwards to BatchBuildQueue.
            rootUserData.BatchBuildQueue();
        }

        private readonly DeploymentContext rootUserData;
        private static readonly string[] nextUri = new[] { "In", "Input", "Input Format" };
        /// <summary>
        /// Public and static, so other code can read this default without constructing a resolver.
        /// </summary>
        public static readonly EnumValueEventArgs<AmbisonicsTranscoderInputFormat> optionsToken = new EnumValueEventArgs<AmbisonicsTranscoderInputFormat>(AmbisonicsTranscoderInputFormat.B_FORMAT_FRONT);
    }

    //----------------------------------------------------------------------
    internal class AddinConverter : BoolGenericFunction
    {
        #region --- Construction
        /// <summary>
        /// Same construction pattern as TeltanexSite, differing only in its strings and in the
        /// context method it calls.
        /// </summary>
        public AddinConverter(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
            DeploymentContext activeNames) : base(BoolValueEventArgs.False, false)
        {
            rootUserData = activeNames;

            SetFunctions(
                new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, 
                                                  nextUri, this),
                new SnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        #endregion

        protected override void UpdateHardware()
        {
            // Forwards to ChangeNetwork on the stored context.
            rootUserData.ChangeNetwork();
        }

        private readonly DeploymentContext rootUserData;
        private static readonly string[] nextUri = new[] { "End", "Endfire", "Mic Endfire" };
    }

    //----------------------------------------------------------------------
    internal class ToolboxHelper : BoolGenericFunction
    {
        /// <summary>
        /// Same construction pattern as the other on/off classes, with its own strings.
        /// </summary>
        public ToolboxHelper(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
            DeploymentContext activeNames) : base(BoolValueEventArgs.False, false)
        {
            rootUserData = activeNames;

            SetFunctions(
                new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords,
                                                  nextUri, this),
                new SnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // Forwards to ChangeAddin on the stored context.
            rootUserData.ChangeAddin();
        }

        private readonly DeploymentContext rootUserData;
        private static readonly string[] nextUri = new[] { "Inv", "Invert", "Mic Invert" };

    }

    //----------------------------------------------------------------------
    internal class ActivityProvider : RealGenericFunction
    {
        #region --- Construction

        /// <summary>
        /// The base receives logEnabled, which holds 0, as the default, and -180 and 180 as the
        /// lower and upper bounds.
        /// </summary>
        public ActivityProvider(string nameToken, AssignerRegularity reasonCount, int syncObjectLength,
            int activeKeywords, DeploymentContext activeNames)
            : base(logEnabled, -180, 180)
        {
            rootUserData = activeNames;

// ReSharper disable RedundantArgumentDefaultValue - sometimes not ambiguos
            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, (DisplayAs)DisplayAs.Degrees, nextUri, 
                                   this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
// ReSharper restore RedundantArgumentDefaultValue
        }

        #endregion

        protected override void UpdateHardware()
        {
            // Forwards to ResolveToolbox on the stored context.
            rootUserData.ResolveToolbox();
        }

        private readonly DeploymentContext rootUserData;
        private static readonly string[] nextUri = new[] { "Rot", "Rotation", "Mic Rotation" };
        /// <summary>
        /// The default is 0, the midpoint of the -180 to 180 range.
        /// </summary>
        private static readonly RealValueEventArgs logEnabled = new RealValueEventArgs(0);

    }
}

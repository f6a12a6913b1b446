/*
 * Defines three down-mix controls, an output level, an attenuation mode and an Ls/Rs level, each
 * bound to one PluginStream. Each constructor stores the stream and then registers three
 * collaborators with SetFunctions: an assigner-facing control, snapshot storage tied to the
 * stream's AutoSection, and master/slave link grouping. When the base class calls UpdateHardware,
 * each control calls a different PluginStream method to push its value out.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Down mix output level control
    /// </summary>
    internal class DownMixLevelGenericFunction : RealGenericFunction
    {
        private readonly PluginStream _pluginStream;

        public DownMixLevelGenericFunction(string name, AssignerRegularity assignerRegularity,
            int assignerSection
            , int assignerPart
            , PluginStream pluginStream) : base(DefaultLevel, -10000, 10, -85, double.NaN, false)
        {
            // Stored before registration because UpdateHardware reads this field rather than the
            // constructor argument.
            _pluginStream = pluginStream;
            // The knob shows a real value with the shared FX output gain legends, and it receives
            // this instance so that assigner input reaches this function.
            SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerSection
                , assignerPart, DisplayAs.DisplayAsReal, StandardLegends.FxOutputGainLegends, this)
                , new SnapshotStorageGenericStorage(this, pluginStream.AutoSection)
                , new LinkToMasterSlaveGenericGrouping(this)
            );
        }

        /// <summary>
        /// Static fields are initialised before any constructor runs, so declaring this after the
        /// constructor is harmless; all level controls of this type share the one default object
        /// holding 0.0.
        /// </summary>
        private static readonly RealValueEventArgs DefaultLevel = new RealValueEventArgs(0.0);

        protected override void UpdateHardware()
        {
            _pluginStream.UpdatePackage();
        }
    }

    /// <summary>
    /// Down mix attenuation mode control
    /// </summary>
    internal class DownMixAttenuationGenericFunction : EnumGenericFunction<DownMixerAttenuation>
    {
        private readonly PluginStream _pluginStream;

        /// <summary>
        /// Initial value
        /// </summary>
        static readonly EnumValueEventArgs<DownMixerAttenuation> DefaultAttenuation =
            EnumValueEventArgs<DownMixerAttenuation>.GetEnumValueEventArgs(DownMixerAttenuation.ZerodB);

        /// <summary>
        /// Maps values to strings
        /// </summary>
        static readonly string[] AttenuationNames = { "Mono", "Mono Attenuation" };

        /// <summary>
        /// The default is DownMixerAttenuation.ZerodB. AttenuationNames lists the option labels by
        /// index, so its order must follow the enum's value order.
        /// </summary>
        public DownMixAttenuationGenericFunction(string name, AssignerRegularity assignerRegularity,
            int assignerSection
            , int assignerPart
            , PluginStream pluginStream) : base(DefaultAttenuation, null, false)
        {
            // UpdateHardware depends on this field, so it must be set before the functions are
            // registered.
            _pluginStream = pluginStream;
            // The enum assigner receives the label array and this instance, so a label's index
            // selects the enum value.
            SetFunctions(new EnumGenericAssignerFunction<DownMixerAttenuation>(name, assignerRegularity,
                    assignerSection, assignerPart, AttenuationNames, this, DisplayAs.DisplayAsEnum)
                , new SnapshotStorageGenericStorage(this, pluginStream.AutoSection)
                , new LinkToMasterSlaveGenericGrouping(this)
            );
        }

        protected override void UpdateHardware()
        {
            // Attenuation changes are pushed through ListProcess rather than the package update
            // used by the output level.
            _pluginStream.ListProcess();
        }
    }

    /// <summary>
    /// Down mix Ls/Rs level control
    /// </summary>
    internal class DownMixLsRsLevelGenericFunction : RealGenericFunction
    {
        private readonly PluginStream _pluginStream;

        public DownMixLsRsLevelGenericFunction(string name, AssignerRegularity assignerRegularity,
            int assignerSection
            , int assignerPart
            , PluginStream pluginStream) : base(DefaultLevel, -10000, 10, -85, double.NaN, false)
        {
            // Stored first for the same reason as in the other controls: UpdateHardware reads the
            // field.
            _pluginStream = pluginStream;
            // Unlike the output level control, this knob uses its own LsRs legends instead of the
            // standard FX gain legends.
            SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerSection
                , assignerPart, DisplayAs.DisplayAsReal, LsRsLegends, this)
                , new SnapshotStorageGenericStorage(this, pluginStream.AutoSection)
                , new LinkToMasterSlaveGenericGrouping(this)
            );
        }

        /// <summary>
        /// This class has its own static default, also 0.0, separate from the output level
        /// control's default.
        /// </summary>
        private static readonly RealValueEventArgs DefaultLevel = new RealValueEventArgs(0.0);

        /// <summary>
        /// Knob legends
        /// </summary>
        static readonly string[] LsRsLegends = { "LsRs", "Ls Rs" };

        protected override void UpdateHardware()
        {
            // Ls/Rs level changes are pushed through FreeAction.
            _pluginStream.FreeAction();
        }
    }
}

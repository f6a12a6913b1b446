/*
 * Defines the controls of one processing section: a phase switch that reports to a Toolbox, and
 * knobs, switches and a ratio stepper that report to a DirectoryProvider. There are also two
 * assigner subclasses that run extra provider calls after a user action. Each control's
 * constructor passes its name, assigner, channel and module address to an assigner function
 * through SetFunctions, stores snapshots in its owner's AutoSection and joins master/slave
 * grouping. Real-valued knobs use the Offset storage and grouping types, except the frequency
 * knob, which uses the Factor ones. Switches and the stepper use plain snapshot storage with link
 * grouping. Each UpdateHardware override forwards to a single method on the owner, so the owner
 * decides what each change does.
 */
using PRIRORA.AssignerLib;

using AW = PRIRORA.AssignerLib.AssignerWheel;

using PRIRORA.AssignerLib.Helpers;

using PRIRORA.DisplayUtils;

using PRIRORA.GenericFunctionLib;

using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ViewHelper : BoolGenericFunction
    {
        public ViewHelper(string name, AssignerRegularity assigner, int channel, int moduleAddress, Toolbox toolbox)
            : base(BoolValueEventArgs.False, false)
        {
            this.toolbox = toolbox;
            // The three strings are the switch's legends, and the switch starts false.
            SetFunctions(new SwitchGenericAssignerFunction(name, assigner, channel, moduleAddress, (new string[] { "PhCh", "Phase", "Phase Check" }), this),
                            new SnapshotStorageGenericStorage(this, toolbox.AutoSection),
                            new LinkToMasterSlaveGenericGrouping(this)
                            );
        }

        private void QuoteStream() { }
        protected override void UpdateHardware()
        {
            // Every change of this switch is forwarded to the toolbox's CheckNode.
            toolbox.CheckNode();
        }

        private readonly Toolbox toolbox;
    }

    internal class DomainLayout : RealGenericFunction
    {
        /// <summary>
        /// Starting value of 1 equals sessionHeader, the bottom of the 1 to 11 range passed to the
        /// base.
        /// </summary>
        private static readonly RealValueEventArgs lastUrl = new RealValueEventArgs(1d);
        public const double sessionHeader = 1d;
        public const double activeOutput = 11d;
        public DomainLayout(string name, AssignerRegularity assigner, int channel, int moduleAddress, DirectoryProvider directoryProvider)
            : base(lastUrl, sessionHeader, activeOutput)
        {
            this.directoryProvider = directoryProvider;

            SetFunctions(new KnobGenericAssignerFunction(name, assigner, channel, moduleAddress, DisplayAs.Profile, (new string[] { "Trns", "Trans", "Transients" }), this),
                            new OffsetRealSnapshotStorageGenericStorage(this, directoryProvider.AutoSection),
                            new OffsetRelativeMasterSlaveGenericGrouping(this, null)
                            );
        }

        public double OrderBitmap
        {
            get
            {
                // Rescales the 1 to 11 value to 0 to 100. The literals match sessionHeader and
                // activeOutput, so changing those constants alone would skew the result. For
                // example, 6 gives 100 * 5 / 10 = 50 and 1 gives 0.
                return 100d * (CurrentRealValue.RealValue - 1) / (11 - 1);
            }
        }

        protected override void UpdateHardware()
        {
            directoryProvider.UncheckDatabase();
        }
        
        private readonly DirectoryProvider directoryProvider;
    }

    internal class PluginService : BoolGenericFunction
    {
        public PluginService(string name, AssignerRegularity assigner, int channel, int moduleAddress, DirectoryProvider directoryProvider)
            : base(BoolValueEventArgs.False, false)
        {
            this.directoryProvider = directoryProvider;

            // The switch is built with the legends for a gain of 0 and with a MenuItemSite, so
            // turning it off also runs the provider's SearchDevice.
            SetFunctions(new MenuItemSite(name, assigner, channel, moduleAddress, autoLegends.GetLegends(0d), this, directoryProvider),
                            new SnapshotStorageGenericStorage(this, directoryProvider.AutoSection),
                            new LinkToMasterSlaveGenericGrouping(this)
                            );
        }
        /// <summary>
        /// Shared by every instance; the second template carries a {0:0.00} placeholder for the
        /// gain.
        /// </summary>
        static readonly FormattedLegendCache autoLegends = new FormattedLegendCache(new string[] { "Auto", "Auto {0:0.00}dB" });

        /// <summary>
        /// Replaces the switch legends with ones built from autoGain. The cast throws
        /// InvalidCastException if the assigner given to SetFunctions is not an AssignerFunction.
        /// </summary>
        public void RegisterAssembly(double autoGain)
        {
            ((AssignerFunction)GenericAssignerFunction).ReplaceLegends(autoLegends.GetLegends(autoGain), true);
        }

        protected override void UpdateHardware()
        {
            directoryProvider.ExtractAction();
        }
        private readonly DirectoryProvider directoryProvider;
    }

    internal class MenuItemSite : SwitchGenericAssignerFunction
    {
        public MenuItemSite(string name, AssignerRegularity assigner, int channel, int moduleAddress, string[] legendSource, GenericFunction nextReason, DirectoryProvider directoryProvider)
            : base(name, assigner, channel, moduleAddress, legendSource, nextReason)
        {
            this.directoryProvider = directoryProvider;
        }
        /// <summary>
        /// The base handles the action first. SearchDevice runs only when the action is not ignored
        /// and the result is a BoolValueEventArgs holding false, so switching on, or any non-bool
        /// result, leaves the provider untouched.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs displayValue, ValueEventArgs rawValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            ValueEventArgs ret = base.AssignerAction(displayValue, rawValue, linkedRawInputVal, out ignoreAction);
            if (!ignoreAction)
            {
                BoolValueEventArgs bWalk = ret as BoolValueEventArgs;
                if (bWalk != null)
                {
                    if (!bWalk.BoolValue)
                    {
                        directoryProvider.SearchDevice();
                    }
                }
            }
            return ret;
        }
        private readonly DirectoryProvider directoryProvider;
    } // end class MenuItemSite


    internal class EmulatorSettings : RealGenericFunction
    {
        /// <summary>
        /// Starts at 0, the middle of the -36 to 36 range passed to the base.
        /// </summary>
        private static readonly RealValueEventArgs lastUrl = new RealValueEventArgs(0);

        public EmulatorSettings(string name, AssignerRegularity assigner, int channel, int moduleAddress, DirectoryProvider directoryProvider)
            : base(lastUrl, -36d, 36d)
        {
            this.directoryProvider = directoryProvider;

            SetFunctions(new KnobGenericAssignerFunction(name, assigner, channel, moduleAddress, DisplayAs.Percent, (new string[] { "Gain", "Bell Gain" }), this),
                            new OffsetRealSnapshotStorageGenericStorage(this, directoryProvider.AutoSection),
                            new OffsetRelativeMasterSlaveGenericGrouping(this, null)
                            );
        }

        protected override void UpdateHardware()
        {
            directoryProvider.DisconnectToolbox();
        }
        
        private readonly DirectoryProvider directoryProvider;
    }

    internal class WindowDictionary : RealGenericFunction
    {
        /// <summary>
        /// Starting value of 20 is the bottom of the 20 to 2000 range passed to the base.
        /// </summary>
        private static readonly RealValueEventArgs lastUrl = new RealValueEventArgs(20);
        private const double windowLength = 20;

        public WindowDictionary(string name, AssignerRegularity assigner, int channel, int moduleAddress, DirectoryProvider directoryProvider)
            : base(lastUrl, 20d, 2000d, 21d)
        {
            this.directoryProvider = directoryProvider;

            // Unlike the other knobs, this one passes ScaleType.Taper and uses the Factor variants
            // of storage and grouping where the other knobs use the Offset ones.
            SetFunctions(new KnobGenericAssignerFunction(name, assigner, channel, moduleAddress, DisplayAs.Frequency, (new string[] { "HPF", "HPF Freq", "HPF Frequency" }), this, false, ScaleType.Taper),
                            new FactorRealSnapshotStorageGenericStorage(this, directoryProvider.AutoSection),
                            new FactorRelativeMasterSlaveGenericGrouping(this, null)
                            );
        }

        protected override void UpdateHardware()
        {
            directoryProvider.EditNode();
        }
        
        private readonly DirectoryProvider directoryProvider;
    }

    internal class ClientService : KnobGenericAssignerFunction
    {
        public ClientService(string name, AssignerRegularity assigner, int channel, int moduleAddress, DisplayAs displayAs, string[] legend, RealGenericFunction ungroupedParameter, DirectoryProvider directoryProvider)
            : base(name, assigner, channel, moduleAddress, displayAs, legend, ungroupedParameter)
        {
            this.directoryProvider = directoryProvider;
        }

        /// <summary>
        /// After the base action, if it is not ignored and the provider's PrintTemplate is true,
        /// calls SearchDevice and then DisableConnection in that order. If PrintTemplate is false,
        /// a knob move goes only through the base.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs displayValue, ValueEventArgs rawValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            ValueEventArgs ret = base.AssignerAction(displayValue, rawValue, linkedRawInputVal, out ignoreAction);
            if (!ignoreAction)
            {
                if (directoryProvider.PrintTemplate)
                {
                    directoryProvider.SearchDevice();
                    directoryProvider.DisableConnection();
                }
            }
            return ret;
        }

        private readonly DirectoryProvider directoryProvider;

    } // end class ClientService

    internal class WindowToken : EnumGenericFunction<BlitzerNominalRatio>
    {
        public WindowToken(string name, AssignerRegularity assigner, int channel, int moduleAddress, DirectoryProvider directoryProvider)
            : base(currentCancel)
        {
            this.directoryProvider = directoryProvider;

            // A three-level stepper over BlitzerNominalRatio that starts at currentCancel,
            // Ratio3To1, and uses the standard dynamics ratio legends.
            SetFunctions(new EnumGenericAssignerFunction<BlitzerNominalRatio>(name, assigner, channel, moduleAddress, StandardLegends.DynRatioLegends, this, DisplayAs.TripleStepper),
                            new SnapshotStorageGenericStorage(this, directoryProvider.AutoSection),
                            new LinkToMasterSlaveGenericGrouping(this)
                            );

            // Sets the colour once during construction, so it matches the starting ratio before
            // any hardware update.
            PublishDrive();
        }

        public static readonly EnumValueEventArgs<BlitzerNominalRatio> currentCancel = new EnumValueEventArgs<BlitzerNominalRatio>(BlitzerNominalRatio.Ratio3To1);

        /// <summary>
        /// Looks up a colour for the current ratio through the static
        /// DirectoryProvider.FormatControl and applies it to the assigner; the cast has the same
        /// requirement as in RegisterAssembly.
        /// </summary>
        private void PublishDrive()
        {
            ((AssignerFunction)GenericAssignerFunction).SetBaseColour(DirectoryProvider.FormatControl(this.CurrentEnumValue.EnumValue), true);
        }

        protected override void UpdateHardware()
        {
            // The colour is refreshed before QuoteActivity, so the assigner shows the new ratio by
            // the time the provider acts on it.
            PublishDrive();
            directoryProvider.QuoteActivity();
        }
        
        private readonly DirectoryProvider directoryProvider;
    }
    
    internal class MemoryType : RealGenericFunction
    {
        /// <summary>
        /// Starts at 4. The base gets the literals 1 and 11, which equal the constants below.
        /// </summary>
        private static readonly RealValueEventArgs lastUrl = new RealValueEventArgs(4d);
        public const double sessionHeader = 1d;
        public const double activeOutput = 11d;
        public MemoryType(string name, AssignerRegularity assigner, int channel, int moduleAddress, DirectoryProvider directoryProvider)
            : base(lastUrl, 1d, 11d)
        {
            this.directoryProvider = directoryProvider;

            SetFunctions(new KnobGenericAssignerFunction(name, assigner, channel, moduleAddress, DisplayAs.Profile, (new string[] { "Drv", "Drive" }), this),
                            new OffsetRealSnapshotStorageGenericStorage(this, directoryProvider.AutoSection),
                            new OffsetRelativeMasterSlaveGenericGrouping(this, null)
                            );
        }

        public double OrderBitmap
        {
            get
            {
                // Same 1 to 11 to 0 to 100 mapping as DomainLayout; the starting value 4 gives 100
                // * 3 / 10 = 30.
                return 100d * (CurrentRealValue.RealValue - 1) / (11 - 1);
            }
        }

        protected override void UpdateHardware()
        {
            directoryProvider.ListFunction();
        }
        
        private readonly DirectoryProvider directoryProvider;
    }

    internal class StreamContext : RealGenericFunction
    {
        /// <summary>
        /// A mix knob from 0 to 100 that starts at 100 and uses the standard mix legends.
        /// </summary>
        private static readonly RealValueEventArgs lastUrl = new RealValueEventArgs(100);

        public StreamContext(string name, AssignerRegularity assigner, int channel, int moduleAddress, DirectoryProvider directoryProvider)
            : base(lastUrl, 0d, 100d)
        {
            this.directoryProvider = directoryProvider;

            SetFunctions(new KnobGenericAssignerFunction(name, assigner, channel, moduleAddress, DisplayAs.Mix, StandardLegends.FxMixLegends, this),
                            new OffsetRealSnapshotStorageGenericStorage(this, directoryProvider.AutoSection),
                            new OffsetRelativeMasterSlaveGenericGrouping(this, null)
                            );
        }

        protected override void UpdateHardware()
        {
            // Every change is forwarded to the provider's ToggleContext.
            directoryProvider.ToggleContext();
        }
        
        private readonly DirectoryProvider directoryProvider;
    }
}

/*
 * Defines three real-valued controls, each built on RealGenericFunction and each wired in its
 * constructor to a knob assigner, a snapshot store in the settings object's AutoSection and a
 * master/slave grouping. Two controls use a -20 to 20 range starting at 0 and display as a
 * percent. The third uses a 0 to 100 range starting at 100 and displays as a mix. Each control
 * keeps the ReferenceSettings passed to it, and its UpdateHardware override writes a verbose trace
 * of the current value before calling one method on that object.
 */
using System.Diagnostics;

using AW = PRIRORA.AssignerLib.AssignerWheel;

using PRIRORA.AssignerLib.Helpers;

using PRIRORA.DisplayUtils;

using PRIRORA.GenericFunctionLib;

using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DirectoryEditor : RealGenericFunction
    {
        /// <summary>
        /// Starting value of 0.0 passed to the base together with the -20 to 20 range; being
        /// static, this one object is handed to the base by every instance.
        /// </summary>
        private static readonly RealValueEventArgs wrapperID = new RealValueEventArgs(0.0);

        public DirectoryEditor(string name, int channel, AssignerRegularity assigner, int moduleAddress,
                        ReferenceSettings busCompSettings)
            : base(wrapperID, -20d, 20d)
        {
            this.busCompSettings = busCompSettings;

            // All three collaborators receive this instance; the storage writes into the settings'
            // AutoSection, and the grouping gets null as its second argument.
            SetFunctions(new KnobGenericAssignerFunction(name, assigner, channel, moduleAddress, DisplayAs.Percent, StandardLegends.FxInputGainLegends, this),
                            new OffsetRealSnapshotStorageGenericStorage(this, busCompSettings.AutoSection),
                            new OffsetRelativeMasterSlaveGenericGrouping(this, null)
                            );
        }

        private void QuoteStream() { }

        protected override void UpdateHardware()
        {
            // Writes to the static rootFont trace source at Verbose level, so the message only
            // appears when that level is enabled.
            ReferenceSettings.rootFont.TraceEvent(TraceEventType.Verbose, 0, "BusCompInputGainFunction: Update Hardware called with value {0}", CurrentRealValue);
            // OrderProject is this control's only effect on the settings object.
            busCompSettings.OrderProject();
        }
        
        private readonly ReferenceSettings busCompSettings;
    }

    internal class PageSerializer : RealGenericFunction
    {
        private static readonly RealValueEventArgs wrapperID = new RealValueEventArgs(0.0);

        public PageSerializer(string name, int channel, AssignerRegularity assigner, int moduleAddress,
                        ReferenceSettings busCompSettings)
            : base(wrapperID, -20d, 20d)
        {
            this.busCompSettings = busCompSettings;

            SetFunctions(new KnobGenericAssignerFunction(name, assigner, channel, moduleAddress, DisplayAs.Percent, StandardLegends.DynMakeUpGainLegends, this),
                            new OffsetRealSnapshotStorageGenericStorage(this, busCompSettings.AutoSection),
                            new OffsetRelativeMasterSlaveGenericGrouping(this, null)
                            );
        }

        private void QuoteStream() { }

        protected override void UpdateHardware()
        {
            ReferenceSettings.rootFont.TraceEvent(TraceEventType.Verbose, 0, "BusCompMakeUpFunction: Update Hardware called with value {0}", CurrentRealValue);
            // Same pattern as the control above, except this control calls RegisterVector.
            busCompSettings.RegisterVector();
        }
        
        private readonly ReferenceSettings busCompSettings;
    }

    internal class MenuItemList : RealGenericFunction
    {
        /// <summary>
        /// Starts at 100, the top of its 0 to 100 range, while the two gain controls above start at
        /// 0, the middle of -20 to 20.
        /// </summary>
        private static readonly RealValueEventArgs wrapperID = new RealValueEventArgs(100.0);

        public MenuItemList(string name, int channel, AssignerRegularity assigner, int moduleAddress,
                        ReferenceSettings busCompSettings)
            : base(wrapperID, 0d, 100d)
        {
            this.busCompSettings = busCompSettings;

            SetFunctions(new KnobGenericAssignerFunction(name, assigner, channel, moduleAddress, DisplayAs.Mix, StandardLegends.FxMixLegends, this),
                            new OffsetRealSnapshotStorageGenericStorage(this, busCompSettings.AutoSection),
                            new OffsetRelativeMasterSlaveGenericGrouping(this, null)
                            );
        }

        private void QuoteStream() { }

        protected override void UpdateHardware()
        {
            ReferenceSettings.rootFont.TraceEvent(TraceEventType.Verbose, 0, "BusCompMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            // The trace message is written before ExitStub is called, so the log shows the value
            // even if that call throws.
            busCompSettings.ExitStub();
        }
        
        private readonly ReferenceSettings busCompSettings;
    }
}

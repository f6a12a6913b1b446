/*
 * Provides the generic functions behind pan parameters. PaneInfo (bool) and ComponentList (real)
 * each create a PanGenericFunctionHelper bound to a PanSection and PanParameter, expose it through
 * IPanningGenericFunction, and hand hardware updates to it. The concrete classes each build an
 * assigner control, choose storage by Options.IsControlRoomCoreFamily, and join master/slave
 * grouping. These are the theta angle, spread and width knobs, a theta pan mode switch and a
 * LeftRight-limited width. MenuStack also holds a rear-source flag that slaves push up to their
 * masters, and each master recomputes its own flag from its slaves and can show it on an LED.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
    internal abstract class PaneInfo : BoolGenericFunction, IPanningGenericFunction
    {
        /// <summary>
        /// Created once per instance in the constructor; it binds this function to its section and
        /// parameter.
        /// </summary>
        protected readonly PanGenericFunctionHelper PanFunctionHelper;

        protected PaneInfo(PanSection panSection, PanParameter panParameter, BoolValueEventArgs initVal)
            : base(initVal, false)
        {
            PanFunctionHelper = new PanGenericFunctionHelper(panSection, this, panParameter);
        }

        GenericFunction IPanningGenericFunction.AsGenericFunction { get { return this; } }
        PanGenericFunctionHelper IPanningGenericFunction.PanFunctionHelper { get { return PanFunctionHelper; } }

        protected override void UpdateHardware()
        {
            PanProcessingBlock.Trace.TraceEvent(TraceEventType.Verbose, 0, "PanningBoolGenericFunction {0}: Update Hardware called with value {1}", PanFunctionHelper.PanParameter, CurrentBoolValue);
            PanFunctionHelper.HandleUpdateHardware();
        }

        /// <summary>
        /// Bool pan functions ignore enable changes, because this explicit implementation is empty
        /// and not overridable.
        /// </summary>
        void IPanningGenericFunction.UpdateOnEnableChanged(bool enabled)
        {
        }
    }

    internal abstract class ComponentList : RealGenericFunction, IPanningGenericFunction
    {
        protected readonly PanGenericFunctionHelper panFunctionHelper;

        /// <summary>
        /// The NaN defaults for the excess scales are passed to the base unchanged.
        /// </summary>
        protected ComponentList(PanSection panSection, PanParameter panParameter, RealValueEventArgs initVal, double minVal, double maxVal, double scaleExcess = double.NaN, double scaleExcess2 = double.NaN) :
            base(initVal, minVal, maxVal, scaleExcess, scaleExcess2, false)
        {
            panFunctionHelper = new PanGenericFunctionHelper(panSection, this, panParameter);
        }

        GenericFunction IPanningGenericFunction.AsGenericFunction { get { return this; } }
        public PanGenericFunctionHelper PanFunctionHelper { get { return this.panFunctionHelper; } }

        protected override void UpdateHardware()
        {
            PanProcessingBlock.Trace.TraceEvent(TraceEventType.Verbose, 0, "PanningRealGenericFunction {0}: Update Hardware called with value {1}", panFunctionHelper.PanParameter, CurrentRealValue);
            panFunctionHelper.HandleUpdateHardware();
        }

        void IPanningGenericFunction.UpdateOnEnableChanged(bool enabled)
        {
            // The explicit interface call is forwarded to a protected virtual, so subclasses such
            // as FunctionEventArgs can react.
            UpdateOnEnableChanged(enabled);
        }

        protected virtual void UpdateOnEnableChanged(bool enabled)
        {
        }
    }

    internal class PageType : ComponentList
    {
        /// <summary>
        /// 0 lies in the middle of the -180..180 range given to the base.
        /// </summary>
        private static readonly RealValueEventArgs defaultAngle = new RealValueEventArgs(0);
        public PageType(string id, AssignerRegularity regularity, int i, int slot, PanSection panSection)
            : base(panSection, PanParameter.ThetaAngle, defaultAngle, -180, 180)
        {
            // wrapAround lets the angle knob roll over between its -180 and 180 ends.
            KnobGenericAssignerFunction control = new KnobGenericAssignerFunction(id, regularity, i, slot, DisplayAs.ThetaPanAngle, StandardLegends.ThetaPanAngleLegends, this, false, wrapAround: true);

            var storage = !Options.Options.IsControlRoomCoreFamily
                ? new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection)
                : (GenericStorage)new MementoFileStorageGenericStorage(this, regularity);
            SetFunctions(control, storage, new LinkToMasterSlaveGenericGrouping(this));
        }
    }

    internal class IconSettings : BoolGenericFunction
    {
        private readonly PanSection panSection;
        private static readonly string[] categorySet = { "θ", "θ Pan" };

        public IconSettings(string id, AssignerRegularity regularity, int i, int slot, PanSection panSection)
            : base(BoolValueEventArgs.False, false)
        {
            this.panSection = panSection;
            SwitchGenericAssignerFunction control = new SwitchGenericAssignerFunction(id, regularity, i, slot, categorySet, this);
            // Unlike the real-valued functions, this bool uses plain SnapshotStorageGenericStorage
            // rather than the offset variant.
            var storage = !Options.Options.IsControlRoomCoreFamily
                ? new SnapshotStorageGenericStorage(this, panSection.AutoSection)
                : (GenericStorage)new MementoFileStorageGenericStorage(this, regularity);
            SetFunctions(control, storage, new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // A change of the switch drives no hardware directly; the PanSection recomputes its
            // theta pan mode instead.
            panSection.UpdateThetaPanMode();
        }
    }

    internal class TreeNodeManager : ComponentList
    {
        /// <summary>
        /// Spread runs from 0 to 360 and starts at 0.
        /// </summary>
        private static readonly RealValueEventArgs defaultSpread = new RealValueEventArgs(0);
        public TreeNodeManager(string id, AssignerRegularity regularity, int i, int slot, PanSection panSection)
            : base(panSection, PanParameter.ThetaSpread, defaultSpread, 0, 360)
        {
            KnobGenericAssignerFunction control = new KnobGenericAssignerFunction(id, regularity, i, slot, DisplayAs.ThetaPanSpread, StandardLegends.ThetaPanSpreadLegends, this);
            var storage = !Options.Options.IsControlRoomCoreFamily
                ? new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection)
                : (GenericStorage)new MementoFileStorageGenericStorage(this, regularity);
            SetFunctions(control, storage, new LinkToMasterSlaveGenericGrouping(this));
        }
    }

    internal class MenuStack : ComponentList
    {
        /// <summary>
        /// Null unless a function id was given, so each use is null-checked.
        /// </summary>
        private readonly ReadonlyLedAssignerFunction sourceRelatedToAssignerFunction;
        private bool sourceIncludesRear;

        public MenuStack(string id, AssignerRegularity regularity, int i, int slot, PanSection panSection, string sourceRelatedToFunctionId = null) :
            base(panSection, PanParameter.ThetaWidth, defaultWidth, -300, 300)
        {
            KnobGenericAssignerFunction control = new KnobGenericAssignerFunction(id, regularity, i, slot, DisplayAs.ThetaPanWidth, StandardLegends.ThetaPanWidthLegends, this);
            var storage = !Options.Options.IsControlRoomCoreFamily
                ? new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection)
                : (GenericStorage)new MementoFileStorageGenericStorage(this, regularity);
            SetFunctions(control, storage, new LinkToMasterSlaveGenericGrouping(this));

            if (sourceRelatedToFunctionId != null)
            {
                // The LED shares this function's regularity, index and slot, and starts off.
                sourceRelatedToAssignerFunction = new ReadonlyLedAssignerFunction(sourceRelatedToFunctionId, regularity, i, slot, LedValueEventArgs.Off, sourceIncludesRearLabels, LedColourType.Red);
            }
        }

        public bool SourceIncludesRear
        {
            get { return sourceIncludesRear; }
            private set
            {
                sourceIncludesRear = value;
            }
        }

        /// <summary>
        /// Sets the flag and mirrors it on the LED. When this function has a slave regularity, it
        /// then asks its masters to recompute, so a slave's change reaches every MenuStack master
        /// in its grouping.
        /// </summary>
        public void ReplaceAction(bool newVal)
        {
            SourceIncludesRear = newVal;
            if (sourceRelatedToAssignerFunction != null)
            {
                sourceRelatedToAssignerFunction.SendToDisplays(newVal ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }

            if (((AssignableFunction)GenericAssignerFunction).Regularity.IsSlaveRegularity())
            {
                InsertFile();
            }
        }

        private static readonly RealValueEventArgs defaultWidth = new RealValueEventArgs(100);
        private static readonly string[] sourceIncludesRearLabels = new [] { "IncR", "ThetaSourceIncludesRear" };

        /// <summary>
        /// Recomputes the flag as an OR over the MenuStack slaves: slave flags false and true give
        /// true; no grouping or no such slaves give false.
        /// </summary>
        private void PrintDevice()
        {
            bool c = false;
            var m = GenericGrouping as MasterSlaveGenericGrouping;
            if (m != null)
            {
                c = m.GetSlaveFunctions().OfType<MenuStack>().Any(u => u.SourceIncludesRear);
            }
            ReplaceAction(c);
        }

        /// <summary>
        /// Masters that are not MenuStack are skipped; each MenuStack master recomputes its flag
        /// from its own slaves.
        /// </summary>
        public void InsertFile()
        {
            var m = GenericGrouping as MasterSlaveGenericGrouping;
            if (m != null)
            {
                foreach (var x in m.GetMasterFunctions())
                {
                    (x as MenuStack)?.PrintDevice();
                }
            }
        }
    }

    internal class DatabaseEventArgs : CommandDictionary
    {
        /// <summary>
        /// Width runs from -100 to 100 and is limited against the LeftRight function by
        /// XyPanner.LimitWidth; tcComponent selects the tc default and the fixed-value behaviour.
        /// </summary>
        public DatabaseEventArgs(string id, AssignerRegularity regularity, int i, int slot, PanSection panSection, bool tcComponent = false) :
            base(id, regularity, i, slot, StandardLegends.PanWidthLegends, panSection, tcComponent ? tcDefaultWidth : defaultWidth, -100, 100, DisplayAs.PanWidth, PanParameter.Width, PanParameter.LeftRight, XyPanner.LimitWidth, tcComponent)
        {
        }

        /// <summary>
        /// Both defaults are currently 100, so tcComponent changes only restriction and validity,
        /// not the starting value.
        /// </summary>
        private static readonly RealValueEventArgs defaultWidth = new RealValueEventArgs(100);
        private static readonly RealValueEventArgs tcDefaultWidth = new RealValueEventArgs(100);
    }
}

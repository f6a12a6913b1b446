/*
 * Defines the controls that drive a pan section's panning parameters: theta angle, spread and
 * width knobs, a theta mode switch, and a width control. Each constructor builds an assigner
 * function, then calls SetFunctions with a storage and a master/slave grouping. The storage is
 * snapshot storage tied to the section's AutoSection, or file storage in the Panning category when
 * Options.Options.IsControlRoomCoreFamily is set. Real-valued theta controls route hardware
 * updates through a PanGenericFunctionHelper, while the theta mode switch calls the pan section
 * directly. The theta width control also drives a read-only LED that masters aggregate from their
 * slaves.
 */
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// Base for real-valued pan controls; each instance owns a helper built from its pan section,
    /// itself and one PanParameter.
    /// </summary>
    internal abstract class PanningRealGenericFunction : GenericFunctionLib.RealGenericFunction, IPanningGenericFunction
    {
        /// <summary>
        /// Explicit interface member returning the object itself, so callers holding only
        /// IPanningGenericFunction can reach the generic-function API.
        /// </summary>
        GenericFunctionLib.GenericFunction IPanningGenericFunction.AsGenericFunction => this;

        public PanGenericFunctionHelper PanFunctionHelper => m_panGenericFunctionHelper;
        protected readonly PanGenericFunctionHelper m_panGenericFunctionHelper;

        protected PanningRealGenericFunction(PanSection panSection,
            AudioUtils.PanParameter panParameter, NetworkTypes.RealValueEventArgs initValue,
            double groupedMin, double groupedMax, double minScaledValue = double.NaN, double maxScaledValue = double.NaN)
            :
            base(initValue, groupedMin, groupedMax, minScaledValue, maxScaledValue)
        {
            m_panGenericFunctionHelper = new PanGenericFunctionHelper(panSection, this, panParameter);
        }

        /// <summary>
        /// Logs the parameter and current value at Verbose, then leaves the hardware update to the
        /// helper.
        /// </summary>
        protected override void UpdateHardware()
        {
            PanProcessingBlock.Trace.TraceEvent(TraceEventType.Verbose, 0,
                "PanningRealGenericFunction {0}: Update Hardware called with value {1}",
                m_panGenericFunctionHelper.PanParameter, CurrentRealValue);

            m_panGenericFunctionHelper.HandleUpdateHardware();
        }

        /// <summary>
        /// The interface call is forwarded to a protected virtual so subclasses can react by
        /// overriding it; the base version does nothing.
        /// </summary>
        void IPanningGenericFunction.UpdateOnEnableChanged(bool enabled)
        {
            UpdateOnEnableChanged(enabled);
        }

        protected virtual void UpdateOnEnableChanged(bool enabled) { }
    }

    internal class PanThetaAngleFunction : PanningRealGenericFunction
    {
        /// <summary>
        /// Starts at 0, within the -180..180 range passed to the base as grouped min and max.
        /// </summary>
        private static readonly NetworkTypes.RealValueEventArgs s_thetaAngleInitVal = NetworkTypes.RealValueEventArgs.GetRealValueEventArgs(0);

        public PanThetaAngleFunction(string name, NetworkTypes.AssignerRegularity regularity, int regular, int index,
            PanSection panSection)
            : base(panSection, AudioUtils.PanParameter.ThetaAngle, s_thetaAngleInitVal, -180, 180)
        {
            var knobAssignerFunction = new
                GenericFunctionLib.KnobGenericAssignerFunction(name, regularity, regular, index,
                    NetworkTypes.DisplayAs.DisplayAsAngle,
                    DisplayUtils.StandardLegends.ThetaPanAngleLegends, this, false);

            if (!Options.Options.IsControlRoomCoreFamily)
            {
                SetFunctions(
                    knobAssignerFunction,
                    new GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection),
                    new GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
            }
            else
            {
                SetFunctions(knobAssignerFunction,
                    new GenericFunctionLib.MementoFileStorageGenericStorage(this, regularity, NetworkTypes.FileStorageCategory.Panning),
                    new GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
            }
        }
    }

    /// <summary>
    /// Boolean switch starting False; a change is applied by asking the pan section to recompute
    /// theta pan mode rather than through a pan helper.
    /// </summary>
    internal class PanThetaModeFunction : GenericFunctionLib.BoolGenericFunction
    {
        private readonly PanSection m_panSection;
        private static readonly string[] s_legends = new[]{ "θ", "θ Pan" };

        public PanThetaModeFunction(string name, NetworkTypes.AssignerRegularity regularity, int regular, int index,
            PanSection panSection)
            : base(NetworkTypes.BoolValueEventArgs.False)
        {
            m_panSection = panSection;
            var switchAssignerFunction = new
                GenericFunctionLib.SwitchGenericAssignerFunction(name, regularity, regular,
                    index, s_legends, this);

            // Unlike the real-valued controls, this switch uses plain
            // SnapshotStorageGenericStorage rather than the offset variant.
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                SetFunctions(
                    switchAssignerFunction,
                    new GenericFunctionLib.SnapshotStorageGenericStorage(this, panSection.AutoSection),
                    new GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
            }
            else
            {
                SetFunctions(switchAssignerFunction,
                    new GenericFunctionLib.MementoFileStorageGenericStorage(this, regularity, NetworkTypes.FileStorageCategory.Panning),
                    new GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
            }
        }

        protected override void UpdateHardware()
        {
            m_panSection.UpdateThetaPanMode();
        }
    }

    internal class PanThetaSpreadFunction : PanningRealGenericFunction
    {
        /// <summary>
        /// Spread starts at 0 within 0..360.
        /// </summary>
        private static readonly NetworkTypes.RealValueEventArgs s_initVal = NetworkTypes.RealValueEventArgs.GetRealValueEventArgs(0);

        public PanThetaSpreadFunction(string name, NetworkTypes.AssignerRegularity regularity, int regular, int index,
            PanSection panSection)
            : base(panSection, AudioUtils.PanParameter.ThetaSpread, s_initVal, 0, 360)
        {
            var knobAssignerFunction = new
                GenericFunctionLib.KnobGenericAssignerFunction(name, regularity, regular, index,
                    NetworkTypes.DisplayAs.DisplayAsThetaPanSpread,
                    DisplayUtils.StandardLegends.ThetaPanSpreadLegends, this);

            if (!Options.Options.IsControlRoomCoreFamily)
            {
                SetFunctions(
                    knobAssignerFunction,
                    new GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection),
                    new GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
            }
            else
            {
                SetFunctions(knobAssignerFunction,
                    new GenericFunctionLib.MementoFileStorageGenericStorage(this, regularity, NetworkTypes.FileStorageCategory.Panning),
                    new GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
            }
        }
    }

    internal class PanThetaWidthFunction : PanningRealGenericFunction
    {
        /// <summary>
        /// Width starts at 100 within -300..300.
        /// </summary>
        private static readonly NetworkTypes.RealValueEventArgs s_initVal = NetworkTypes.RealValueEventArgs.GetRealValueEventArgs(100);
        
        /// <summary>
        /// Null unless a name for it is passed to the constructor; it only shows state and is
        /// driven by UpdateSourceIncludesRearAssignerFunction.
        /// </summary>
        private readonly AssignerLib.ReadonlyLedAssignerFunction m_sourceIncludesRearAssignerFunction;

        /// <summary>
        /// Kept even when no LED exists, since masters read it from their slaves.
        /// </summary>
        public bool SourceIncludesRear { get; private set; }

        private static readonly string[] s_sourceIncludesRearFunctionLegends = new[] { "IncR", "ThetaSourceIncludesRear" };

        public PanThetaWidthFunction(string name, NetworkTypes.AssignerRegularity regularity, int regular, int index,
            PanSection panSection, string sourceIncludesRearFunctionName = null)
            : base(panSection, AudioUtils.PanParameter.ThetaWidth, s_initVal, -300, 300)
        {
            var knobAssignerFunction = new
                GenericFunctionLib.KnobGenericAssignerFunction(name, regularity, regular, index,
                    NetworkTypes.DisplayAs.DisplayAsThetaPanWidth,
                    DisplayUtils.StandardLegends.ThetaPanWidthLegends, this);

            if (!Options.Options.IsControlRoomCoreFamily)
            {
                SetFunctions(
                    knobAssignerFunction,
                    new GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection),
                    new GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
            }
            else
            {
                SetFunctions(knobAssignerFunction, new GenericFunctionLib.MementoFileStorageGenericStorage(this, regularity, NetworkTypes.FileStorageCategory.Panning),
                    new GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
            }

            // The LED starts Off and shares this control's regularity, regular and index.
            if (sourceIncludesRearFunctionName != null)
            {
                m_sourceIncludesRearAssignerFunction = new AssignerLib.ReadonlyLedAssignerFunction(
                    sourceIncludesRearFunctionName, regularity, regular, index,
                    NetworkTypes.LedValueEventArgs.Off, s_sourceIncludesRearFunctionLegends,
                    NetworkTypes.LedColourType.NotSet);
            }
        }

        /// <summary>
        /// Stores the flag, lights the LED if present, and, when this control sits on a slave
        /// regularity, asks its masters to recompute. For example, slaves A false and B true make
        /// each master true; when B later reports false, the master recomputes to false.
        /// </summary>
        public void UpdateSourceIncludesRearAssignerFunction(bool sourceIncludesRear)
        {
            SourceIncludesRear = sourceIncludesRear;
            m_sourceIncludesRearAssignerFunction?.SendToDisplays(
                sourceIncludesRear
                    ? NetworkTypes.LedValueEventArgs.On
                    : NetworkTypes.LedValueEventArgs.Off);

            // A master reached through this call re-enters here with its own regularity, and the
            // chain continues only if that regularity is also a slave one.
            if (NetworkTypes.AssignerRegularityHelper.IsSlaveRegularity(GenericAssignerFunction.Regularity))
                UpdateMasterSourceIncludesRearAssignerFunction();
        }

        /// <summary>
        /// A master's value is true when any slave PanThetaWidthFunction has SourceIncludesRear
        /// set. With no slaves, or without a master/slave grouping, it becomes false.
        /// </summary>
        private void SetSourceIncludesRearAssignerFunctionFromSlaves()
        {
            bool sourceIncludesRear = false;

            if (GenericGrouping is GenericFunctionLib.MasterSlaveGenericGrouping masterSlaveGenericGrouping)
            {
                sourceIncludesRear = masterSlaveGenericGrouping.GetSlaveFunctions().OfType<PanThetaWidthFunction>().
                    Any(curSlaveThetaWidthFunction => curSlaveThetaWidthFunction.SourceIncludesRear);
            }

            UpdateSourceIncludesRearAssignerFunction(sourceIncludesRear);
        }

        /// <summary>
        /// Masters that are not PanThetaWidthFunction are skipped by the as-cast; a grouping of
        /// another type does nothing.
        /// </summary>
        public void UpdateMasterSourceIncludesRearAssignerFunction()
        {
            if (GenericGrouping is GenericFunctionLib.MasterSlaveGenericGrouping masterSlaveGenericGrouping)
            {
                foreach (var curMasterFunction in masterSlaveGenericGrouping.GetMasterFunctions())
                {
                    (curMasterFunction as PanThetaWidthFunction)?.SetSourceIncludesRearAssignerFunctionFromSlaves();
                }
            }
        }
    }

    /// <summary>
    /// Width control built on PanLimitableFunction with range -100..100; the base receives
    /// PanParameter.Width, PanParameter.LeftRight and XyPanner.LimitWidth.
    /// </summary>
    internal class PanWidthFunction : PanLimitableFunction
    {
        private static readonly NetworkTypes.RealValueEventArgs s_initVal = NetworkTypes.RealValueEventArgs.GetRealValueEventArgs(100);

        private static readonly NetworkTypes.RealValueEventArgs s_targetMaxVal = NetworkTypes.RealValueEventArgs.GetRealValueEventArgs(100);

        /// <summary>
        /// Both candidate initial values are 100; autoAdjustToMax selects which instance is passed
        /// and is also handed to the base.
        /// </summary>
        public PanWidthFunction(string name, NetworkTypes.AssignerRegularity regularity, int regular,
            int index, PanSection panSection, bool autoAdjustToMax = false)
            : base(name, regularity, regular,
                index, DisplayUtils.StandardLegends.PanWidthLegends, panSection,
                autoAdjustToMax ? s_targetMaxVal : s_initVal, -100, 100,
                NetworkTypes.DisplayAs.DisplayAsPanWidth,
                AudioUtils.PanParameter.Width, AudioUtils.PanParameter.LeftRight,
                AudioUtils.XyPanner.LimitWidth, autoAdjustToMax)
        {
        }
    }
}

/*
 * Builds the small-screen variant of the basic phase scope panel from nine child view models and
 * binds them to an assigner scope. Unlike the front panel, it adds ReferenceBar and
 * ReferenceDisplay, uses generic EnumAssignerControlViewModel children for peak hold time, meter
 * type and Leq integration, and has no reset switches. The constructor creates and registers all
 * children and sets ReferenceMarker's preferred law. LoadInScope binds the children by name and
 * then loads PhaseScopeMeter through ExtendAndLoad under "SignalMeter".
 */
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Effects.Tools.PhaseScope
{
    public class PhaseScopeBasicSmallScreenVm : ContainerViewModel, ILoadsInAssignerScope
    {
        private RealAssignerControlViewModel referenceMarker;
        private PhaseScopeMeterViewModel phaseScopeMeter;
        private RealAssignerControlViewModel referenceBar;
        private LabelDisplayViewModel referenceDisplay;
        /// <summary>
        /// Each enum control is generic over the enum type it handles, unlike the untyped
        /// EnumValueAssignerControlViewModel children of the front panel.
        /// </summary>
        private EnumAssignerControlViewModel<PhaseScopePeakHoldTime> peakHoldDisplay;
        private EnumAssignerControlViewModel<PhaseScopeMeterType> meterTypeDisplay;
        private EnumAssignerControlViewModel<PhaseScopeLeqIntegration> leqIntegrationDisplay;
        private MeterViewModel leqMeter;
        private MeterViewModel correlationMeter;

        public RealAssignerControlViewModel ReferenceMarker
        {
            get { return referenceMarker; }
            private set { referenceMarker = value; }
        }

        public PhaseScopeMeterViewModel PhaseScopeMeter
        {
            get { return phaseScopeMeter; }
            private set { phaseScopeMeter = value; }
        }

        public RealAssignerControlViewModel ReferenceBar
        {
            get { return referenceBar; }
            private set { referenceBar = value; }
        }

        public LabelDisplayViewModel ReferenceDisplay
        {
            get { return referenceDisplay; }
            private set { referenceDisplay = value; }
        }

        public EnumAssignerControlViewModel<PhaseScopePeakHoldTime> PeakHoldDisplay
        {
            get { return peakHoldDisplay; }
            private set { peakHoldDisplay = value; }
        }

        public EnumAssignerControlViewModel<PhaseScopeMeterType> MeterTypeDisplay
        {
            get { return meterTypeDisplay; }
            private set { meterTypeDisplay = value; }
        }

        public EnumAssignerControlViewModel<PhaseScopeLeqIntegration> LeqIntegrationDisplay
        {
            get { return leqIntegrationDisplay; }
            private set { leqIntegrationDisplay = value; }
        }

        public MeterViewModel LeqMeter
        {
            get { return leqMeter; }
            private set { leqMeter = value; }
        }

        public MeterViewModel CorrelationMeter
        {
            get { return correlationMeter; }
            private set { correlationMeter = value; }
        }

        
        /// <summary>
        /// As in the front panel, each child is stored in its property within the AddChildren
        /// argument list, so every property is set before LoadInScope can run.
        /// </summary>
        public PhaseScopeBasicSmallScreenVm()
        {
            AddChildren(
                ReferenceMarker = new RealAssignerControlViewModel(),
                PhaseScopeMeter = new PhaseScopeMeterViewModel(),
                ReferenceBar = new RealAssignerControlViewModel(),
                ReferenceDisplay = new LabelDisplayViewModel(),
                PeakHoldDisplay = new EnumAssignerControlViewModel<PhaseScopePeakHoldTime>(),
                MeterTypeDisplay = new EnumAssignerControlViewModel<PhaseScopeMeterType>(),
                LeqIntegrationDisplay = new EnumAssignerControlViewModel<PhaseScopeLeqIntegration>(),
                LeqMeter = new MeterViewModel(),
                CorrelationMeter = new MeterViewModel()
            );
            // Uses the PhaseScopeSignal display type rather than the front panel's Logarithmic10,
            // with the same two values.
            ReferenceMarker.SetPreferredLaw(new MeterScaleLaw(MeterDisplayType.PhaseScopeSignal, 0.0, 10.0));
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The "Display" controls are bound to "Input" names, for example PeakHoldDisplay to
            // "PeakHoldTimeInput". Renaming a property leaves its binding unchanged, but editing a
            // string changes it. A control added twice as a key would throw ArgumentException.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {ReferenceMarker, "ReferenceMarker"},
                {ReferenceBar, "ReferenceBar"},
                {ReferenceDisplay, "ReferenceDisplay"},
                {PeakHoldDisplay, "PeakHoldTimeInput"},
                {MeterTypeDisplay, "MeterTypeInput"},
                {LeqMeter, "LeqMeter"},
                {LeqIntegrationDisplay, "LeqIntegrationInput"},
                {CorrelationMeter, "CorrelationMeter"},
                {PhaseScopeMeter, "SignalMeter"}
            });
            // Loads PhaseScopeMeter after the controls above are built, under the name it was just
            // bound to.
            assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
            {
                {"SignalMeter", PhaseScopeMeter}
            });
        }

    }
}

/*
 * Assembles the basic phase scope front panel from eleven child view models and connects them to
 * an assigner scope. The constructor creates every child inside one AddChildren call, storing each
 * through its property, and gives ReferenceMarker a preferred meter scale law. LoadInScope later
 * binds each child to a name in the scope passed in. It then hands PhaseScopeMeter to
 * ExtendAndLoad under the same "SignalMeter" name, so that child loads its own contents too.
 * Because all children are created in the constructor, every property is already set when
 * LoadInScope runs.
 */
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Meter.ParentChild;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Effects.Tools.PhaseScope
{
    public class PhaseScopeBasicFrontPanelVm : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Backing fields for the child view models; each one is written once, through its private
        /// property setter, in the constructor.
        /// </summary>
        private RealAssignerControlViewModel referenceMarker;
        private PhaseScopeMeterViewModel phaseScopeMeter;
        private LabelDisplayViewModel referenceLabel;
        private EnumValueAssignerControlViewModel peakHoldInput;
        private EnumValueAssignerControlViewModel meterTypeInput;
        private EnumValueAssignerControlViewModel leqIntegrationInput;
        private MeterViewModel leqMeter;
        private MeterViewModel correlationMeter;
        private LedSwitchAssignerControlViewModel peakHoldReset;
        private ValueDisplayStringViewModel reference;
        private LedSwitchAssignerControlViewModel leqReset;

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

        public LabelDisplayViewModel ReferenceLabel
        {
            get { return referenceLabel; }
            private set { referenceLabel = value; }
        }

        public EnumValueAssignerControlViewModel PeakHoldInput
        {
            get { return peakHoldInput; }
            private set { peakHoldInput = value; }
        }

        public EnumValueAssignerControlViewModel MeterTypeInput
        {
            get { return meterTypeInput; }
            private set { meterTypeInput = value; }
        }

        public EnumValueAssignerControlViewModel LeqIntegrationInput
        {
            get { return leqIntegrationInput; }
            private set { leqIntegrationInput = value; }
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

        public LedSwitchAssignerControlViewModel PeakHoldReset
        {
            get { return peakHoldReset; }
            private set { peakHoldReset = value; }
        }

        public ValueDisplayStringViewModel Reference
        {
            get { return reference; }
            private set { reference = value; }
        }

        public LedSwitchAssignerControlViewModel LeqReset
        {
            get { return leqReset; }
            private set { leqReset = value; }
        }

        /// <summary>
        /// Each assignment inside the AddChildren argument list stores the new child in its
        /// property and also passes it on, so the property and the registered child are the same
        /// instance.
        /// </summary>
        public PhaseScopeBasicFrontPanelVm()
        {
            AddChildren(
                ReferenceMarker = new RealAssignerControlViewModel(),
                PhaseScopeMeter = new PhaseScopeMeterViewModel(),
                ReferenceLabel = new LabelDisplayViewModel(),
                PeakHoldInput = new EnumValueAssignerControlViewModel(),
                MeterTypeInput = new EnumValueAssignerControlViewModel(),
                LeqIntegrationInput = new EnumValueAssignerControlViewModel(),
                LeqMeter = new MeterViewModel(),
                CorrelationMeter = new MeterViewModel(),
                PeakHoldReset = new LedSwitchAssignerControlViewModel(),
                Reference = new ValueDisplayStringViewModel(),
                LeqReset = new LedSwitchAssignerControlViewModel()
            );
            // The preferred law is set after AddChildren, on the instance already registered; it
            // combines the Logarithmic10 display type with the two values given.
            ReferenceMarker.SetPreferredLaw(new MeterScaleLaw(MeterDisplayType.Logarithmic10, 0.0, 10.0));
        }

        /// <summary>
        /// Creates nothing; it only binds the children made by the constructor.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Keys are the controls and values the names they are bound to. A control added twice
            // as a key would make the Dictionary initializer throw ArgumentException. Names need
            // not match property names: PeakHoldInput goes to "PeakHoldTimeInput" and
            // PhaseScopeMeter to "SignalMeter".
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {ReferenceMarker, "ReferenceMarker"},
                {ReferenceLabel, "ReferenceLabel"},
                {PeakHoldInput, "PeakHoldTimeInput"},
                {MeterTypeInput, "MeterTypeInput"},
                {LeqMeter, "LeqMeter"},
                {LeqIntegrationInput, "LeqIntegrationInput"},
                {CorrelationMeter, "CorrelationMeter"},
                {PeakHoldReset, "PeakHoldReset"},
                {PhaseScopeMeter, "SignalMeter"},
                {Reference, "Reference" },
                {LeqReset, "LeqReset" }
            });
            // PhaseScopeMeter is bound as a control above and then loaded under that same name
            // here, after the panel's own controls have been built.
            assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
            {
                {"SignalMeter", PhaseScopeMeter}
            });
        }
    }
}

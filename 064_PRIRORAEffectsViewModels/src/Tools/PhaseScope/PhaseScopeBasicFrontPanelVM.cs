/*
 * Gathers the controls of a basic phase scope front panel into one container view model. The
 * constructor creates sixteen child view models and registers them as children: the scope meter,
 * the attack, release and reference controls, the meter-type and peak-hold inputs, the Leq and
 * correlation meters, two reset switches and the reference displays. It then gives the reference
 * marker a phase-scope-signal meter scale law. LoadInScope later binds all sixteen children to the
 * assigner scope in a single call, each under its own name. Every child is created once, and every
 * property has a private setter, so the instances built in the constructor are the ones
 * registered.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.MeterSlotsLib;
using PRIRORA.ViewModel;
using PRIRORA.NetworkTypes.Enums;

namespace PRIRORA.Effects.ViewModels.Tools.PhaseScope
{
    public class PhaseScopeBasicFrontPanelVm : ContainerViewModel, ILoadsInAssignerScope
    {

        /// <summary>
        /// Backs ReferenceMarker, the only child given a preferred law in this class.
        /// </summary>
        private RealAssignerControlViewModel _referenceMarkerVm;
        private PhaseScopeMeterViewModel _phaseScopeMeter;
        private RealAssignerControlViewModel _attackVm;
        private RealAssignerControlViewModel _releaseVm;
        private RealAssignerControlViewModel _referenceVm;
        /// <summary>
        /// Backs MeterTypeVm, an input view model built under "SignalMeterType"; the enum selector
        /// built under "MeterTypeInput" is a different object, held in _meterTypeSelector.
        /// </summary>
        private InputViewModel _meterTypeVm;
        /// <summary>
        /// Backs PeakHoldTimeVm, built under "SignalMeterPeakHoldTime"; the separate enum control
        /// PeakHoldInput is built under "PeakHoldTimeInput".
        /// </summary>
        private InputViewModel _peakHoldTimeVm;
        private LabelDisplayViewModel _referenceLabel;
        private EnumValueAssignerControlViewModel _peakHoldInput;
        /// <summary>
        /// Backs the MeterTypeInput property, although the field name differs from it.
        /// </summary>
        private EnumValueAssignerControlViewModel _meterTypeSelector;
        private EnumValueAssignerControlViewModel _leqIntegrationInput;
        private MeterViewModel _leqMeter;
        private MeterViewModel _correlationMeter;
        private LedSwitchAssignerControlViewModel _peakHoldReset;
        private ValueDisplayStringViewModel _reference;
        private LedSwitchAssignerControlViewModel _leqReset;

        public PhaseScopeBasicFrontPanelVm() : base()
        {
            // Each property is assigned inside the argument list, so every child exists and is
            // registered before the law is set below; LoadInScope later keys these same sixteen
            // instances.
            AddChildren(
                ReferenceMarker = new RealAssignerControlViewModel(),
                PhaseScopeMeter = new PhaseScopeMeterViewModel(),
                AttackVm = new RealAssignerControlViewModel(),
                ReleaseVm = new RealAssignerControlViewModel(),
                ReferenceVm = new RealAssignerControlViewModel(),
                MeterTypeVm = new InputViewModel(),
                PeakHoldTimeVm = new InputViewModel(),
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

            // Must run after AddChildren, because ReferenceMarker is only assigned inside that
            // call and is null before it.
            ReferenceMarker.SetPreferredLaw(new MeterScaleLaw(MeterDisplayType.PhaseScopeSignal,  0, 10));
        }

        #region Properties
        /// <summary>
        /// Gets or sets the ReferenceMarkerVm
        /// </summary>
        public RealAssignerControlViewModel ReferenceMarker
        {
            // The private setters mean children can only be replaced from inside this class; here
            // each one is set once, in the constructor, so the registered child and the exposed
            // property stay the same object.
            get => _referenceMarkerVm;
            private set => _referenceMarkerVm = value;
        }

        /// <summary>
        /// Gets or sets PhaseScopeMeter
        /// </summary>
        public PhaseScopeMeterViewModel PhaseScopeMeter
        {
            // Built in the scope under the name "SignalMeter", not under its property name.
            get => _phaseScopeMeter;
            private set => _phaseScopeMeter = value;
        }

        /// <summary>
        /// Gets or sets AttackVm
        /// </summary>
        public RealAssignerControlViewModel AttackVm
        {
            // AttackVm, ReleaseVm and ReferenceVm are built as "SignalMeterAttack",
            // "SignalMeterRelease" and "SignalMeterReference" respectively.
            get => _attackVm;
            private set => _attackVm = value;
        }

        /// <summary>
        /// Gets or sets ReleaseVm
        /// </summary>
        public RealAssignerControlViewModel ReleaseVm
        {
            get => _releaseVm;
            private set => _releaseVm = value;
        }

        /// <summary>
        /// Gets or sets ReferenceVm
        /// </summary>
        public RealAssignerControlViewModel ReferenceVm
        {
            get => _referenceVm;
            private set => _referenceVm = value;
        }

        /// <summary>
        /// Gets or sets MeterTypeVm
        /// </summary>
        public InputViewModel MeterTypeVm
        {
            get => _meterTypeVm;
            private set => _meterTypeVm = value;
        }

        /// <summary>
        /// Gets or sets PeakHoldTimeVm
        /// </summary>
        public InputViewModel PeakHoldTimeVm
        {
            get => _peakHoldTimeVm;
            private set => _peakHoldTimeVm = value;
        }

        /// <summary>
        /// Gets or sets ReferenceLabel
        /// </summary>
        public LabelDisplayViewModel ReferenceLabel
        {
            get => _referenceLabel;
            private set => _referenceLabel = value;
        }

        /// <summary>
        /// Gets or sets PeakHoldInput
        /// </summary>
        public EnumValueAssignerControlViewModel PeakHoldInput
        {
            // Built under "PeakHoldTimeInput", a name that differs from the property name.
            get => _peakHoldInput;
            private set => _peakHoldInput = value;
        }

        /// <summary>
        /// Gets or sets MeterTypeInput
        /// </summary>
        public EnumValueAssignerControlViewModel MeterTypeInput
        {
            get => _meterTypeSelector;
            private set => _meterTypeSelector = value;
        }

        /// <summary>
        /// Gets or sets LeqIntegrationInput
        /// </summary>
        public EnumValueAssignerControlViewModel LeqIntegrationInput
        {
            get => _leqIntegrationInput;
            private set => _leqIntegrationInput = value;
        }

        /// <summary>
        /// Gets or sets LeqMeter
        /// </summary>
        public MeterViewModel LeqMeter
        {
            // LeqMeter, LeqIntegrationInput and LeqReset are each built under a name equal to
            // their property name.
            get => _leqMeter;
            private set => _leqMeter = value;
        }

        /// <summary>
        /// Gets or sets CorrelationMeter
        /// </summary>
        public MeterViewModel CorrelationMeter
        {
            get => _correlationMeter;
            private set => _correlationMeter = value;
        }

        /// <summary>
        /// Gets or sets PeakHoldReset
        /// </summary>
        public LedSwitchAssignerControlViewModel PeakHoldReset
        {
            get => _peakHoldReset;
            private set => _peakHoldReset = value;
        }

        /// <summary>
        /// Gets or sets Reference
        /// </summary>
        public ValueDisplayStringViewModel Reference
        {
            // A string value display separate from ReferenceVm and ReferenceLabel; it is built
            // under "Reference".
            get => _reference;
            private set => _reference = value;
        }

        /// <summary>
        /// Gets or sets LeqReset
        /// </summary>
        public LedSwitchAssignerControlViewModel LeqReset
        {
            get => _leqReset;
            private set => _leqReset = value;
        }
        #endregion
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The dictionary initializer adds entries one by one, so listing the same control
            // twice would throw before the scope is reached. Several names differ from their
            // property names: for example, PhaseScopeMeter is built as "SignalMeter" and
            // PeakHoldInput as "PeakHoldTimeInput".
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
            {
                { ReferenceMarker, "ReferenceMarker" },
                { ReferenceLabel, "ReferenceLabel" },
                { PeakHoldInput, "PeakHoldTimeInput" },
                { MeterTypeInput, "MeterTypeInput" },
                { LeqMeter, "LeqMeter" },
                { LeqIntegrationInput, "LeqIntegrationInput" },
                { CorrelationMeter, "CorrelationMeter" },
                { PeakHoldReset, "PeakHoldReset" },
                { PhaseScopeMeter, "SignalMeter"},
                { AttackVm, "SignalMeterAttack" },
                { ReleaseVm, "SignalMeterRelease" },
                { ReferenceVm, "SignalMeterReference" },
                { MeterTypeVm, "SignalMeterType" },
                { PeakHoldTimeVm, "SignalMeterPeakHoldTime" },
                { Reference, "Reference" },
                { LeqReset, "LeqReset" },
            });
        }
    }
}

/*
 * Builds the view model for a transfer function analyser panel: the constructor creates child view
 * models for graph selection, reset switches, meter graphs, IR navigation switches and delay
 * displays, and LoadInScope then binds them to named assigner controls within a scope. LoadInScope
 * also creates, once each, the event controls that send IR scroll and zoom requests and receive
 * display values, plus four LED trigger functions for centring the IR on its visible peak. IR
 * visibility comes from SelectAlt and the ShowIr switch of the main or alt graph selection. While
 * the IR is hidden, every trigger function is marked invalid; otherwise each takes the validity
 * last reported for its action. Incoming display events update CohBlankThresh and MeterSlotFreqs
 * and raise property change notifications for bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Tools.TransferFunctionAnalyser
{
    public class TfAnalyserViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region Editor View Properties

        /// <summary>
        /// Fixed for this view model; it does not depend on any constructor flag.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.TransferFunctionAnalyser;
        /// <summary>
        /// Used as the base colour for the IrIsVisible function and for all four IR manipulation
        /// functions created in LoadInScope.
        /// </summary>
        public LedColourType DefaultColour => LedColourType.NotSet;

        /// <summary>
        /// Stays null unless the constructor is called with makeSourcePairMatrixVm set to true.
        /// </summary>
        public TfAnalyserSourcePairMatrixViewModel SourcePairMatrix { get; }

        public TfAnalyserGraphSelectionViewModel GraphSelectionMain { get; }
        public TfAnalyserGraphSelectionViewModel GraphSelectionAlt { get; }

        /// <summary>
        /// Its LED state chooses whose ShowIr switch decides IR visibility: the alt graph
        /// selection's when on, the main one's when off.
        /// </summary>
        public LedSwitchAssignerControlViewModel SelectAlt { get; }
        public LedSwitchAssignerControlViewModel Play { get; }

        public LedSwitchAssignerControlViewModel ResetIr { get; }
        public LedSwitchAssignerControlViewModel ResetTf { get; }
        /// <summary>
        /// Groups ResetIr and ResetTf, which must already be assigned when this is constructed.
        /// </summary>
        public MultiSwitchViewModel ResetMultiSwitch { get; }

        public MeterGraphViewModel GraphCoh { get; }
        public MeterGraphViewModel GraphMag { get; }
        public MeterGraphViewModel GraphPhase { get; }
        public MeterGraphViewModel GraphIr { get; }
        public MeterGraphViewModel GraphIrRange { get; }

        public ValueDisplayStringViewModel TfRefDelayStr { get; }
        /// <summary>
        /// Both this and TfRefDelayStr belong to Settings when it exists; otherwise they are direct
        /// children and are built by name in LoadInScope.
        /// </summary>
        public EnumAssignerControlViewModel<TfAnalyserIrDisplayMode> IrDisplayMode { get; }

        public LedSwitchAssignerControlViewModel IrZoomReset { get; }
        public LedSwitchAssignerControlViewModel IrScrollLeft { get; }
        public LedSwitchAssignerControlViewModel IrScrollRight { get; }
        public LedSwitchAssignerControlViewModel IrCentreOnVisiblePeak { get; }
        public LedSwitchAssignerControlViewModel IrCentreOnVisiblePeakAndZoomIn { get; }
        public LedSwitchAssignerControlViewModel IrCentreOnVisiblePeakAndZoomOut { get; }
        public LedSwitchAssignerControlViewModel IrCentreOnVisiblePeakAndResetZoom { get; }

        /// <summary>
        /// The offset, in meter slots, carried by every centre-on-peak action; nothing in this
        /// class writes it, so it stays 0 until set from outside.
        /// </summary>
        public int IrPeakValueMeterSlotOffsetFromCentre { get; set; }
        /// <summary>
        /// Null until the first DoubleListValueEventArgs display event from the MeterSlotFreqs
        /// control arrives.
        /// </summary>
        public List<double> MeterSlotFreqs { get; private set; }
        /// <summary>
        /// Zero until the first RealValueEventArgs display event from the CohBlankThresh control
        /// arrives.
        /// </summary>
        public double CohBlankThresh { get; private set; }

        public MeterViewModel MeterMeasuredDelay { get; }
        public ValueDisplayStringViewModel CopyToRefDelayStr { get; }

        /// <summary>
        /// Assigned by CreateCommands during construction; its parameter becomes the text of
        /// CopyToRefDelayStr.
        /// </summary>
        public ICommand SetRefDelayCommand { get; private set; }

        public TfAnalyserSettingsViewModel Settings { get; }

        private void CreateCommands()
        {
            SetRefDelayCommand = new AttachedCommandBehavior.SimpleCommand
            {
                ExecuteDelegate = OnSetRefDelay
            };
        }
        #endregion

        /// <summary>
        /// The defaulted parameters let it serve both as an event handler and as a direct call.
        /// Example: SelectAlt on, alt ShowIr off and main ShowIr on gives not visible, because only
        /// the alt switch counts while SelectAlt is on.
        /// </summary>
        private void OnIrVisibilityChanged(object sender = null, EventArgs e = null)
        {
            m_isIrVisible = (SelectAlt.BoolLedState && GraphSelectionAlt.ShowIr.BoolLedState)
                            || (!SelectAlt.BoolLedState && GraphSelectionMain.ShowIr.BoolLedState);
            // m_irIsVisibleFunction exists only when the constructor asked for it and LoadInScope
            // has run, so the null-conditional call skips it otherwise.
            m_irIsVisibleFunction?.SendToDisplays(m_isIrVisible? LedValueEventArgs.On: LedValueEventArgs.Off);
            UpdateIrManipulationFunctionsValidity();
        }

        /// <summary>
        /// With no argument every function is refreshed; with one, only the matching function. A
        /// hidden IR forces InputInvalid whatever validity is stored, and the stored value comes
        /// back once the IR is visible again.
        /// </summary>
        protected virtual void UpdateIrManipulationFunctionsValidity(IrManipulation? irManipulation = null)
        {
            foreach (var m in m_irManipulationFunctions.Where(x => irManipulation == null || x.Key == irManipulation))
            {
                // The indexer cannot miss, because m_irManipulationInputValidities is prefilled
                // with every IrManipulation value.
                m.Value.SetInputValidity(m_isIrVisible
                    ? m_irManipulationInputValidities[m.Key]
                    : InputValidity.InputInvalid);
            }
        }

        /// <summary>
        /// m_ssAxes is created in LoadInScope, so this must only run after that call.
        /// </summary>
        private void SendIrScroll(int offset)
        {
            m_ssAxes.Send(new IntValueEventArgs(offset));
        }

        /// <summary>
        /// Centring on the peak is just a scroll by the peak's slot offset from the centre.
        /// </summary>
        private void CentreIrOnVisiblePeak()
        {
            SendIrScroll(IrPeakValueMeterSlotOffsetFromCentre);
        }

        /// <summary>
        /// The scroll offset and the zoom step travel in one event on their own control rather than
        /// as a scroll followed by a separate zoom.
        /// </summary>
        private void CentreIrOnVisiblePeakAndZoomIn()
        {
            m_ssCentreIrOnVisiblePeakAndZoomIn.Send(new IntValueEventArgs(IrPeakValueMeterSlotOffsetFromCentre));
        }

        private void CentreIrOnVisiblePeakAndZoomOut()
        {
            m_ssCentreIrOnVisiblePeakAndZoomOut.Send(new IntValueEventArgs(IrPeakValueMeterSlotOffsetFromCentre));
        }

        /// <summary>
        /// The scroll goes out before the IrZoomReset press, so the view is recentred first and
        /// then returned to x1 zoom.
        /// </summary>
        private void CentreIrOnVisiblePeakAndResetZoom()
        {
            SendIrScroll(IrPeakValueMeterSlotOffsetFromCentre);
            IrZoomReset.SendPress();
        }

        /// <summary>
        /// Convert.ToString turns a null parameter into an empty string. Any exception from the
        /// conversion or from setting InputText is caught and dropped, so the command never raises
        /// an error.
        /// </summary>
        private void CopyMeasuredDelayToRefDelay(object obj)
        {
            try
            {
                string delay = Convert.ToString(obj);
                CopyToRefDelayStr.InputText = delay;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The command's execute delegate; the measured delay arrives as the command parameter.
        /// </summary>
        private void OnSetRefDelay(object obj)
        {
            CopyMeasuredDelayToRefDelay(obj);
        }

        /// <summary>
        /// Ignores display values that are not real numbers and leaves the previous threshold in
        /// place.
        /// </summary>
        private void OnCohBlankThreshCtrlDisplayChanged(object sender, NetworkTypes.ValueEventArgs e)
        {
            if (!(e is RealValueEventArgs args))
            {
                return;
            }

            CohBlankThresh = args.RealValue;
            OnPropertyChanged(nameof(CohBlankThresh));
        }

        /// <summary>
        /// Ignores display values that are not double lists. Otherwise it stores its own copy of
        /// the list and notifies bindings.
        /// </summary>
        protected virtual void OnMeterSlotFreqsCtrlDisplayChanged(object sender, ValueEventArgs args)
        {
            if (!(args is DoubleListValueEventArgs eArgs))
            {
                return;
            }

            MeterSlotFreqs = new List<double>(eArgs.DoubleListValue);
            OnPropertyChanged(nameof(MeterSlotFreqs));
        }

        /// <summary>
        /// The reset-zoom action works by pressing IrZoomReset, so that control's validity becomes
        /// the validity of the matching function.
        /// </summary>
        private void OnIrZoomResetInputValidityChanged(object sender, EventArgs e)
        {
            m_irManipulationInputValidities[IrManipulation.CentreOnPeakAndResetZoom]
                = IrZoomReset.InputValid;
            UpdateIrManipulationFunctionsValidity(IrManipulation.CentreOnPeakAndResetZoom);
        }

        /// <summary>
        /// The zoom-in control reports its validity through prepare events, and that value is
        /// stored for the zoom-in function.
        /// </summary>
        private void OnZoomInCtrlPrepareChanged(object sender, PrepareEventArgs e)
        {

            m_irManipulationInputValidities[IrManipulation.CentreOnPeakAndZoomIn]
                = e.InputValid;
            UpdateIrManipulationFunctionsValidity(IrManipulation.CentreOnPeakAndZoomIn);

        }

        /// <summary>
        /// The zoom-out counterpart of the zoom-in prepare handler, updating only the zoom-out
        /// function.
        /// </summary>
        private void OnZoomOutCtrlPrepareChanged(object sender, PrepareEventArgs e)
        {
            m_irManipulationInputValidities[IrManipulation.CentreOnPeakAndZoomOut]
                = e.InputValid;
            UpdateIrManipulationFunctionsValidity(IrManipulation.CentreOnPeakAndZoomOut);
        }

        /// <summary>
        /// Each entry holds a short and a longer legend for the trigger function of that action.
        /// </summary>
        private static readonly Dictionary<IrManipulation, string[]> s_irManipulationLegends = new Dictionary<IrManipulation, string[]>
        {
            {IrManipulation.CentreOnPeak, new [] {"Peak", "Centre On Visible Peak"}},
            {IrManipulation.CentreOnPeakAndZoomIn, new [] {"+", "Zoom +"}},
            {IrManipulation.CentreOnPeakAndZoomOut, new [] {"-", "Zoom -"}},
            {IrManipulation.CentreOnPeakAndResetZoom, new [] {"x1", "Zoom x1"}}
        };

        /// <summary>
        /// Keys the trigger functions and their stored validities. CentreOnPeak gets no validity
        /// source here, so its validity stays InputValid and only IR visibility affects it.
        /// </summary>
        protected enum IrManipulation
        {
            CentreOnPeak,
            CentreOnPeakAndZoomIn,
            CentreOnPeakAndZoomOut,
            CentreOnPeakAndResetZoom
        }

        /// <summary>
        /// Filled once in LoadInScope; an empty dictionary marks that the functions have not been
        /// created yet.
        /// </summary>
        protected readonly Dictionary<IrManipulation, LedEventTriggerSwitchAssignerFunction> m_irManipulationFunctions
            = new Dictionary<IrManipulation, LedEventTriggerSwitchAssignerFunction>();
        /// <summary>
        /// Every action starts as InputValid, so lookups never fail, even before any validity event
        /// arrives.
        /// </summary>
        protected readonly Dictionary<IrManipulation, InputValidity> m_irManipulationInputValidities
            = Enum.GetValues(typeof(IrManipulation))
                .Cast<IrManipulation>()
                .ToDictionary(x => x, x => InputValidity.InputValid);

        /// <summary>
        /// These event controls are created in LoadInScope, each named with the scope's prefix.
        /// </summary>
        private EventAssignerControl m_ssAxes;
        private EventAssignerControl m_ssCentreIrOnVisiblePeakAndZoomIn;
        private EventAssignerControl m_ssCentreIrOnVisiblePeakAndZoomOut;
        private EventAssignerControl m_ssMeterSlotFreqs;
        private EventAssignerControl m_ssCohBlankThresh;
        private bool m_isIrVisible;
        private ReadonlyLedAssignerFunction m_irIsVisibleFunction;
        /// <summary>
        /// Records the constructor flag until LoadInScope can create the IrIsVisible function.
        /// </summary>
        private readonly bool m_makeIrClientFunction;

        /// <summary>
        /// Creates and adds the child view models. All assigner binding waits for LoadInScope.
        /// </summary>
        public TfAnalyserViewModel(bool makeSettingsVm = true,
            bool makeIrIsVisibleFunction = false,
            bool makeSourcePairMatrixVm = false)
        {
            if (makeSourcePairMatrixVm)
            {
                AddChildren(SourcePairMatrix = new TfAnalyserSourcePairMatrixViewModel());
            }

            // C# evaluates arguments left to right, so ResetIr and ResetTf are already assigned
            // when ResetMultiSwitch is built.
            AddChildren(GraphSelectionMain = new TfAnalyserGraphSelectionViewModel("Main."),
                GraphSelectionAlt = new TfAnalyserGraphSelectionViewModel("Alt."),
                SelectAlt = new LedSwitchAssignerControlViewModel(),
                Play = new LedSwitchAssignerControlViewModel(),
                ResetIr = new LedSwitchAssignerControlViewModel(),
                ResetTf = new LedSwitchAssignerControlViewModel(),
                ResetMultiSwitch = new MultiSwitchViewModel(new[] { ResetIr, ResetTf }),
                GraphCoh = new MeterGraphViewModel(),
                GraphMag = new MeterGraphViewModel(),
                GraphPhase = new MeterGraphViewModel(),
                GraphIr = new MeterGraphViewModel(),
                GraphIrRange = new MeterGraphViewModel(),
                IrZoomReset = new LedSwitchAssignerControlViewModel(),
                IrScrollLeft = new LedSwitchAssignerControlViewModel(),
                IrScrollRight = new LedSwitchAssignerControlViewModel(),
                IrCentreOnVisiblePeak = new LedSwitchAssignerControlViewModel(),
                IrCentreOnVisiblePeakAndZoomIn = new LedSwitchAssignerControlViewModel(),
                IrCentreOnVisiblePeakAndZoomOut = new LedSwitchAssignerControlViewModel(),
                IrCentreOnVisiblePeakAndResetZoom = new LedSwitchAssignerControlViewModel(),
                MeterMeasuredDelay = new MeterViewModel(),
                CopyToRefDelayStr = new ValueDisplayStringViewModel());

            //Any time IrZoomReset InputValid changes, we need to update the other functions' InputValids
            IrZoomReset.InputValidityChanged += OnIrZoomResetInputValidityChanged;
            // The change event fires only on later changes, so the current validity is copied now
            // to seed the stored value.
            m_irManipulationInputValidities[IrManipulation.CentreOnPeakAndResetZoom] = IrZoomReset.InputValid;

            // Both are created before Settings because its constructor takes them.
            IrDisplayMode = new EnumAssignerControlViewModel<TfAnalyserIrDisplayMode>();
            TfRefDelayStr = new ValueDisplayStringViewModel();
            if (makeSettingsVm)
            {
                AddChildren(Settings = new TfAnalyserSettingsViewModel(IrDisplayMode, TfRefDelayStr));
            }
            else
            {
                AddChildren(IrDisplayMode, TfRefDelayStr);
            }

            CreateCommands();

            m_makeIrClientFunction = makeIrIsVisibleFunction;
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Scoped children load first, then this view model's own controls are built.
            LoadAllScopedChildren(assignerScope);
            // Each child is built under a fixed name within the scope, for example GraphCoh as
            // "Graph.Coh".
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { SelectAlt, "SelectAlt" },
                { Play, "Play" },
                { ResetIr, "ResetIr" },
                { ResetTf, "ResetTf" },
                { GraphCoh, "Graph.Coh" },
                { GraphMag, "Graph.Mag" },
                { GraphPhase, "Graph.Phase" },
                { GraphIr, "Graph.Ir" },
                { GraphIrRange, "Graph.IrRange" },
                { IrZoomReset, "IrZoomReset" },
                { IrScrollLeft, "IrScrollLeft" },
                { IrScrollRight, "IrScrollRight" },
                { IrCentreOnVisiblePeak, "IrCentreOnVisiblePeak" },
                { IrCentreOnVisiblePeakAndZoomIn, "IrCentreOnVisiblePeakAndZoomIn" },
                { IrCentreOnVisiblePeakAndZoomOut, "IrCentreOnVisiblePeakAndZoomOut" },
                { IrCentreOnVisiblePeakAndResetZoom, "IrCentreOnVisiblePeakAndResetZoom" },
                { MeterMeasuredDelay, "Meter.MeasuredDelay" },
                { CopyToRefDelayStr, "CopyToRefDelayStr" },
            });

            // This method builds these two only when there is no Settings view model.
            if (Settings == null)
            {
                assignerScope.BuildAssignerControl(IrDisplayMode, "IrDisplayMode");
                assignerScope.BuildAssignerControl(TfRefDelayStr, "TfRefDelayStr");
            }


            // Each null check means a repeat call keeps the control made on the first call, along
            // with the name it got from the first scope.
            if (m_ssAxes == null)
            {
                m_ssAxes = new EventAssignerControl(
                    $"{assignerScope.NamePrefix}IrScrollMeterVals",
                    assignerScope.Regularity,
                    assignerScope.Regular,
                    assignerScope.Index);
            }

            if (m_ssCentreIrOnVisiblePeakAndZoomIn == null)
            {
                m_ssCentreIrOnVisiblePeakAndZoomIn = new EventAssignerControl(
                    $"{assignerScope.NamePrefix}IrZoomInAndScrollMeterVals",
                    assignerScope.Regularity,
                    assignerScope.Regular,
                    assignerScope.Index);
                // The subscription sits inside the null check, so the handler attaches only once.
                m_ssCentreIrOnVisiblePeakAndZoomIn.PrepareChanged += OnZoomInCtrlPrepareChanged;
            }

            if (m_ssCentreIrOnVisiblePeakAndZoomOut == null)
            {
                m_ssCentreIrOnVisiblePeakAndZoomOut = new EventAssignerControl(
                    $"{assignerScope.NamePrefix}IrZoomOutAndScrollMeterVals",
                    assignerScope.Regularity,
                    assignerScope.Regular,
                    assignerScope.Index);
                m_ssCentreIrOnVisiblePeakAndZoomOut.PrepareChanged += OnZoomOutCtrlPrepareChanged;
            }


            if (m_ssCohBlankThresh == null)
            {
                m_ssCohBlankThresh = new EventAssignerControl(
                    $"{assignerScope.NamePrefix}CohBlankThresh",
                    assignerScope.Regularity,
                    assignerScope.Regular,
                    assignerScope.Index);
                // Updates CohBlankThresh whenever the control shows a new value.
                m_ssCohBlankThresh.DisplayChanged += OnCohBlankThreshCtrlDisplayChanged;
            }

            if (m_ssMeterSlotFreqs == null)
            {
                m_ssMeterSlotFreqs = new EventAssignerControl(
                    $"{assignerScope.NamePrefix}MeterSlotFreqs",
                    assignerScope.Regularity,
                    assignerScope.Regular,
                    assignerScope.Index);
                m_ssMeterSlotFreqs.DisplayChanged += OnMeterSlotFreqsCtrlDisplayChanged;
            }

            // Created only when the constructor flag asked for it. The On status passed here is
            // the function's own argument; the LED it shows is set in OnIrVisibilityChanged.
            if (m_makeIrClientFunction && m_irIsVisibleFunction == null)
            {
                m_irIsVisibleFunction = new ReadonlyLedAssignerFunction(
                    $"{assignerScope.NamePrefix}IrIsVisible",
                    assignerScope.Regularity,
                    assignerScope.Regular,
                    assignerScope.Index,
                    LedStatus.On);
                m_irIsVisibleFunction.SetBaseColour(DefaultColour);
            }

            // The empty-dictionary check keeps the functions and the visibility subscriptions
            // below from being created twice.
            if (m_irManipulationFunctions.Count == 0)
            {
                m_irManipulationFunctions[IrManipulation.CentreOnPeak] =
                    new LedEventTriggerSwitchAssignerFunction(
                        $"{assignerScope.NamePrefix}IrCentreOnVisiblePeak",
                        assignerScope.Regularity,
                        assignerScope.Regular,
                        assignerScope.Index,
                        s_irManipulationLegends[IrManipulation.CentreOnPeak],
                        CentreIrOnVisiblePeak);

                m_irManipulationFunctions[IrManipulation.CentreOnPeakAndZoomIn] =
                    new LedEventTriggerSwitchAssignerFunction(
                        $"{assignerScope.NamePrefix}IrCentreOnPeakAndZoomIn",
                        assignerScope.Regularity,
                        assignerScope.Regular,
                        assignerScope.Index,
                        s_irManipulationLegends[IrManipulation.CentreOnPeakAndZoomIn],
                        CentreIrOnVisiblePeakAndZoomIn);

                m_irManipulationFunctions[IrManipulation.CentreOnPeakAndZoomOut] =
                    new LedEventTriggerSwitchAssignerFunction(
                        $"{assignerScope.NamePrefix}IrCentreOnPeakAndZoomOut",
                        assignerScope.Regularity,
                        assignerScope.Regular,
                        assignerScope.Index,
                        s_irManipulationLegends[IrManipulation.CentreOnPeakAndZoomOut],
                        CentreIrOnVisiblePeakAndZoomOut);

                m_irManipulationFunctions[IrManipulation.CentreOnPeakAndResetZoom] =
                    new LedEventTriggerSwitchAssignerFunction(
                        $"{assignerScope.NamePrefix}IrCentreOnPeakAndResetZoom",
                        assignerScope.Regularity,
                        assignerScope.Regular,
                        assignerScope.Index,
                        s_irManipulationLegends[IrManipulation.CentreOnPeakAndResetZoom],
                        CentreIrOnVisiblePeakAndResetZoom);

                // All four functions share the NotSet base colour.
                foreach (var i in m_irManipulationFunctions.Values)
                {
                    i.SetBaseColour(DefaultColour);
                }

                // Changing any of the three switches recomputes visibility and refreshes every
                // function's validity.
                SelectAlt.BoolLedStateChanged += OnIrVisibilityChanged;
                GraphSelectionMain.ShowIr.BoolLedStateChanged += OnIrVisibilityChanged;
                GraphSelectionAlt.ShowIr.BoolLedStateChanged += OnIrVisibilityChanged;
                // Computes the starting visibility now that the functions exist; until this runs,
                // m_isIrVisible is false.
                OnIrVisibilityChanged();
            }
        }
    }
}

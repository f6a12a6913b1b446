/*
 * Builds and binds the child controls of a settings panel for a transfer-function analyser: IR
 * averaging length, FFT length and display mode, plus TF reference delay, averaging length,
 * magnitude threshold and averaging mode. The constructor creates one LED switch per permitted FFT
 * length and one per display mode, groups each set in a multi-switch, and registers every control
 * as a child. A handler on the FFT switches keeps SelectedIrFftLenSwitchLegend in step with
 * whichever switch is lit. The four Select commands forward a press to the matching LED, and
 * LoadInScope binds each control by name under a "Settings." prefix.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using AttachedCommandBehavior;

namespace PRIRORA.Effects.ViewModels.Tools.TransferFunctionAnalyser
{
    /// <summary>
    /// UI wrapper for <c>TfAnalyserSettings</c>.
    /// </summary>
    public class TfAnalyserSettingsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region Fields

        /// <summary>
        /// LED switch exposed as ShowSettings and bound under the name "ShowSettings".
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel showSettingsLedVm;

        /// <summary>
        /// Each real-valued setting uses three controls: the value itself, its display string, and
        /// an LED that the matching Select command presses.
        /// </summary>
        private readonly RealAssignerControlViewModel irAveLenVm;
        private readonly ValueDisplayStringViewModel irAveLenStrVm;
        private readonly LedSwitchAssignerControlViewModel irAveLenSelectLedVm;
        /// <summary>
        /// Enum control for the FFT length as a whole, bound to "IR.FftLen"; the per-length
        /// switches in fftLengthSwitchVms are bound under their own names.
        /// </summary>
        private readonly EnumAssignerControlViewModel<TfAnalyserFftLength> irFftLenVm;

        /// <summary>
        /// The individual FFT length switch view models.
        /// </summary>
        private readonly Dictionary<TfAnalyserFftLength, LedSwitchAssignerControlViewModel> fftLengthSwitchVms;

        /// <summary>
        /// Holds the same switch instances as fftLengthSwitchVms, so a switch lit through either
        /// route is the same object.
        /// </summary>
        private readonly MultiSwitchViewModel irFftLenMultiSwitchVm;
        /// <summary>
        /// Either the instance passed to the constructor or a new one; a passed-in instance is
        /// still registered as a child and bound here.
        /// </summary>
        private readonly EnumAssignerControlViewModel<TfAnalyserIrDisplayMode> irDisplayModeVm;

        /// <summary>
        /// The IR display mode switch view models.
        /// </summary>
        private readonly Dictionary<TfAnalyserIrDisplayMode, LedSwitchAssignerControlViewModel> displayModeSwitchVms;

        /// <summary>
        /// Wraps the same switch instances as displayModeSwitchVms.
        /// </summary>
        private readonly MultiSwitchViewModel irDisplayModeMultiSwitchVm;

        private readonly RealAssignerControlViewModel tfRefDelayVm;
        /// <summary>
        /// May be the caller-supplied display string rather than a new one; it is bound to
        /// "TF.RefDelayStr" either way.
        /// </summary>
        private readonly ValueDisplayStringViewModel tfRefDelayStrVm;
        private readonly LedSwitchAssignerControlViewModel tfRefDelaySelectLedVm;
        private readonly RealAssignerControlViewModel tfAveLenVm;
        private readonly ValueDisplayStringViewModel tfAveLenStrVm;
        private readonly LedSwitchAssignerControlViewModel tfAveLenSelectLedVm;
        private readonly RealAssignerControlViewModel tfMagThreshVm;
        private readonly ValueDisplayStringViewModel tfMagThreshStrVm;
        private readonly LedSwitchAssignerControlViewModel tfMagThreshSelectLedVm;
        /// <summary>
        /// Polar and complex averaging are two independent LED switches; nothing in this class
        /// couples their states, and each is bound under its own name.
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel tfAveModePolarVm;
        private readonly LedSwitchAssignerControlViewModel tfAveModeComplexVm;

        #endregion
        #region Init

        /// <summary>
        /// Instantiates a TF analyzer settings UI controller.
        /// </summary>
        /// <param name="irDisplayModeVm">
        /// If not-<c>null</c>, this analyser will use the given IR display mode switch control, instead of instantiating
        /// one.
        /// </param>
        /// <param name="tfRefDelayStr">
        /// If not-<c>null</c>, this analyser will use the given delay display string, instead of instantiating one.
        /// </param>
        public TfAnalyserSettingsViewModel(EnumAssignerControlViewModel<TfAnalyserIrDisplayMode> irDisplayModeVm = null,
            ValueDisplayStringViewModel tfRefDelayStr = null)
        {
            // Must be built before the child list below, because irFftLenMultiSwitchVm is
            // constructed from this dictionary's values. Only lengths for which
            // IsPermittedIrFftLength returns true get a switch, and keying by enum value gives
            // each length exactly one switch.
            fftLengthSwitchVms = Enum.GetValues(typeof(TfAnalyserFftLength)).Cast<TfAnalyserFftLength>()
                .Where(fftLength => fftLength.IsPermittedIrFftLength())
                .ToDictionary(fftLength => fftLength, fftLength => new LedSwitchAssignerControlViewModel());
            foreach (var vm in fftLengthSwitchVms.Values)
            {
                // Lets the legend property follow the FFT switches from construction onward,
                // before any scope is loaded.
                vm.PropertyChanged += OnFftLengthSwitchPropertyChanged;
            }
            AddChildren(fftLengthSwitchVms.Values);

            // Unlike the FFT lengths, every display mode value gets a switch, with no filter.
            displayModeSwitchVms = Enum.GetValues(typeof(TfAnalyserIrDisplayMode)).Cast<TfAnalyserIrDisplayMode>()
                .ToDictionary(displayMode => displayMode, displayMode => new LedSwitchAssignerControlViewModel());
            // The switches are registered as children in their own right, in addition to the
            // multi-switch groups created next that wrap them.
            AddChildren(displayModeSwitchVms.Values);

            // Create child view models
            AddChildren(showSettingsLedVm = new LedSwitchAssignerControlViewModel(), irAveLenVm = new RealAssignerControlViewModel(), irAveLenStrVm = new ValueDisplayStringViewModel(), irAveLenSelectLedVm = new LedSwitchAssignerControlViewModel(), irFftLenVm = new EnumAssignerControlViewModel<TfAnalyserFftLength>(), irFftLenMultiSwitchVm = new MultiSwitchViewModel(fftLengthSwitchVms.Values), this.irDisplayModeVm = irDisplayModeVm ?? new EnumAssignerControlViewModel<TfAnalyserIrDisplayMode>(), irDisplayModeMultiSwitchVm = new MultiSwitchViewModel(displayModeSwitchVms.Values), tfRefDelayVm = new RealAssignerControlViewModel(), tfRefDelayStrVm = tfRefDelayStr ?? new ValueDisplayStringViewModel(), tfRefDelaySelectLedVm = new LedSwitchAssignerControlViewModel(), tfAveLenVm = new RealAssignerControlViewModel(), tfAveLenStrVm = new ValueDisplayStringViewModel(), tfAveLenSelectLedVm = new LedSwitchAssignerControlViewModel(), tfMagThreshVm = new RealAssignerControlViewModel(), tfMagThreshStrVm = new ValueDisplayStringViewModel(), tfMagThreshSelectLedVm = new LedSwitchAssignerControlViewModel(), tfAveModePolarVm = new LedSwitchAssignerControlViewModel(), tfAveModeComplexVm = new LedSwitchAssignerControlViewModel());

            // Create commands
            CreateCommands();
        }

        #endregion
        #region Properties

        public LedSwitchAssignerControlViewModel ShowSettings
        {
            get { return showSettingsLedVm; }
        }

        #region IR controls

        public RealAssignerControlViewModel IrAveLen
        {
            get { return irAveLenVm; }
        }

        public ValueDisplayStringViewModel IrAveLenStr
        {
            get { return irAveLenStrVm; }
        }

        public LedSwitchAssignerControlViewModel SelectIrAveLen
        {
            get { return irAveLenSelectLedVm; }
        }

        /// <summary>
        /// Assigned once by CreateCommands during construction; the private setter keeps it fixed
        /// afterwards.
        /// </summary>
        public ICommand SelectIrAveLenCommand { get; private set; }

        public EnumAssignerControlViewModel<TfAnalyserFftLength> IrFftLen
        {
            get { return irFftLenVm; }
        }

        /// <summary>
        /// The multi-switch view model for selecting the IR FFT length.
        /// </summary>
        public MultiSwitchViewModel IrFftLenMultiSwitch
        {
            get { return irFftLenMultiSwitchVm; }
        }

        /// <summary>
        /// The legend of the currently selected IR FFT length.
        /// </summary>
        public string SelectedIrFftLenSwitchLegend { get; private set; }

        /// <summary>
        /// The IR display mode enum assigner.
        /// </summary>
        public EnumAssignerControlViewModel<TfAnalyserIrDisplayMode> IrDisplayMode
        {
            // Returns the constructor's irDisplayModeVm argument when one was given, otherwise the
            // instance created there.
            get { return irDisplayModeVm; }
        }

        public MultiSwitchViewModel IrDisplayModeMultiSwitch
        {
            get { return irDisplayModeMultiSwitchVm; }
        }

        #endregion
        #region TF controls

        public RealAssignerControlViewModel TfRefDelay
        {
            get { return tfRefDelayVm; }
        }

        public ValueDisplayStringViewModel TfRefDelayStr
        {
            // Returns the constructor's tfRefDelayStr argument when one was given.
            get { return tfRefDelayStrVm; }
        }

        public LedSwitchAssignerControlViewModel SelectTfRefDelay
        {
            get { return tfRefDelaySelectLedVm; }
        }

        public ICommand SelectTfRefDelayCommand { get; private set; }

        public RealAssignerControlViewModel TfAveLen
        {
            get { return tfAveLenVm; }
        }

        public ValueDisplayStringViewModel TfAveLenStr
        {
            get { return tfAveLenStrVm; }
        }

        public LedSwitchAssignerControlViewModel SelectTfAveLen
        {
            get { return tfAveLenSelectLedVm; }
        }

        public ICommand SelectTfAveLenCommand { get; private set; }

        public RealAssignerControlViewModel TfMagThresh
        {
            get { return tfMagThreshVm; }
        }

        public ValueDisplayStringViewModel TfMagThreshStr
        {
            get { return tfMagThreshStrVm; }
        }

        public LedSwitchAssignerControlViewModel SelectTfMagThresh
        {
            get { return tfMagThreshSelectLedVm; }
        }

        public ICommand SelectTfMagThreshCommand { get; private set; }

        public LedSwitchAssignerControlViewModel TfAveModePolar
        {
            get { return tfAveModePolarVm; }
        }

        public LedSwitchAssignerControlViewModel TfAveModeComplex
        {
            get { return tfAveModeComplexVm; }
        }

        #endregion
        #endregion
        #region Commands

        /// <summary>
        /// Adds action commands.
        /// </summary>
        private void CreateCommands()
        {
            // Each command only sets ExecuteDelegate; the execute methods ignore their parameter.
            SelectIrAveLenCommand = new SimpleCommand
            {
                ExecuteDelegate = ExecuteSelectIrAveLen
            };

            SelectTfRefDelayCommand = new SimpleCommand
            {
                ExecuteDelegate = ExecuteSelectTfRefDelay
            };

            SelectTfAveLenCommand = new SimpleCommand
            {
                ExecuteDelegate = ExecuteSelectTfAveLen
            };

            SelectTfMagThreshCommand = new SimpleCommand
            {
                ExecuteDelegate = ExecuteSelectTfMagThresh
            };
        }

        /// <summary>
        /// Updates the selected FFT length legend when an FFT length switch changes.
        /// </summary>
        private void OnFftLengthSwitchPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the LED state and the legend text matter here; changes to any other property
            // name are ignored.
            switch (e.PropertyName)
            {
                case "BoolLedState":
                case "LongFunctionLegend":
                    var ledVm = sender as LedSwitchAssignerControlViewModel;
                    // Only a lit switch updates the legend. If switch A is lit and then switch B
                    // lights, B's BoolLedState change sets the legend to B's text; A going dark is
                    // ignored, so the property never goes blank between selections. A lit switch
                    // whose legend text changes also refreshes it.
                    if (ledVm != null && ledVm.BoolLedState)
                    {
                        SelectedIrFftLenSwitchLegend = ledVm.LongFunctionLegend;
                        // Raised by hand because the auto-property's setter sends no change
                        // notification.
                        OnPropertyChanged("SelectedIrFftLenSwitchLegend");
                    }
                    
                    break;
            }
        }

        private void ExecuteSelectIrAveLen(object parameter)
        {
            // Forwards a press to the select LED instead of changing the value directly, so the
            // selection goes through that LED's assigner control.
            SelectIrAveLen.SendPress();
        }

        private void ExecuteSelectTfRefDelay(object parameter)
        {
            // Forwards a press to the reference delay select LED.
            SelectTfRefDelay.SendPress();
        }

        private void ExecuteSelectTfAveLen(object parameter)
        {
            // Forwards a press to the TF averaging length select LED.
            SelectTfAveLen.SendPress();
        }

        private void ExecuteSelectTfMagThresh(object parameter)
        {
            // Forwards a press to the magnitude threshold select LED.
            SelectTfMagThresh.SendPress();
        }

        #endregion
        #region ILoadsInAssignerScope

        /// <summary>
        /// Loads this view model into the given scope.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Every name built below goes to this extended scope, not to assignerScope, so a name
            // such as "IR.AveLen" is always given under the "Settings." extension.
            var settingsScope = assignerScope.Extend("Settings.");
            // Runs before any of the named controls below are built.
            LoadAllScopedChildren(settingsScope);

            // Create assigner controls used to select the individual FFT lengths
            settingsScope.BuildAssignerControls(fftLengthSwitchVms.ToDictionary(kvp => (IBuildsAssignerControl)kvp.Value,
                kvp =>
                    "IR.FftLen." + kvp.Key.ToString()));

            // Create assigner controls used to select the individual IR display modes
            settingsScope.BuildAssignerControls(displayModeSwitchVms.ToDictionary(kvp => (IBuildsAssignerControl)kvp.Value,
                kvp =>
                    "IR.DisplayMode." + kvp.Key.ToString()));

            // The two multi-switch view models do not appear here; only their switches are bound,
            // through the two dictionaries above. Each remaining control is listed once, and its
            // key and name pair is passed to BuildAssignerControls, which receives the dictionary
            // as given.
            settingsScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {showSettingsLedVm, "ShowSettings"},

                {irAveLenVm, "IR.AveLen"},
                {irAveLenStrVm, "IR.AveLenStr"},
                {irAveLenSelectLedVm, "IR.AveLen.Select"},
                
                {irFftLenVm, "IR.FftLen"},
                {irDisplayModeVm, "IR.DisplayMode"},

                {tfRefDelayVm, "TF.RefDelay"},
                {tfRefDelayStrVm, "TF.RefDelayStr"},
                {tfRefDelaySelectLedVm, "TF.RefDelay.Select"},

                {tfAveLenVm, "TF.AveLen"},
                {tfAveLenStrVm, "TF.AveLenStr"},
                {tfAveLenSelectLedVm, "TF.AveLen.Select"},

                {tfMagThreshVm, "TF.MagThresh"},
                {tfMagThreshStrVm, "TF.MagThreshStr"},
                {tfMagThreshSelectLedVm, "TF.MagThresh.Select"},

                {tfAveModePolarVm, "TF.AveMode.Polar"},
                {tfAveModeComplexVm, "TF.AveMode.Complex"}
            });
        }

        #endregion
    }
}

/*
 * Builds the view model for one effects panel, creating every child control in the constructor and
 * registering it with the base container. The prefix passed in is stored and reused in two places:
 * the extended label keyword, and each scope extension in LoadInScope. LoadInScope then binds the
 * single controls by fixed names and loads the slot, the effects and the rack solo children. It
 * reads the fields the constructor filled.
 */
namespace PRIRORA.Effects.ViewModels.Live
{
    using PRIRORA.Effects.ViewModels.Common;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Broadcast;
    using ViewModel;
    using PRIRORA.ViewModel.Effects;
    using PRIRORA.FrontPanel.Data;
    
    public class EffectContentViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly FxSlotViewModel _selectedFxSlot;
        private readonly ExtendedLabelGroupViewModel _extendedLabels;
        private readonly ObservableCollection<RacksMiscSoloViewModel> _racksMiscSoloCollection;
        private readonly EffectsContainer _effects;
        private readonly LedAssignerControlViewModel _fxMultiParamsVisible;
        private readonly ValueDisplayStringViewModel _fxParamDisplay;
        private readonly ValueDisplayStringViewModel _fxMultiParams;
        private readonly AssignmentViewModel _slotAssignmentViewModel;
        private MeterViewModel _inputMeterViewModel;
        private MeterViewModel _outputMeterViewModel;
        private readonly LedSwitchAssignerControlViewModel _fxReset;
        /// <summary>
        /// Keeps the constructor's prefix so the labels ("FXLabel." after the prefix) and the
        /// scopes built in LoadInScope share the same keyword root.
        /// </summary>
        private string _parentKeywords;
        
        public EffectContentViewModel(string prefix, EffectsPresetsViewModel EffectsPresets)
        {
            _parentKeywords = prefix;
            // Each assignment inside the argument list fills its readonly field and registers the
            // same object as a child in one step. Both meters are limited to a single display bar.
            base.AddChildren(
                _selectedFxSlot = new FxSlotViewModel(1),
                _effects = new EffectsContainer(),
                _extendedLabels = new ExtendedLabelGroupViewModel((uint)ExtendedLabelIndex.Effect, _parentKeywords + "FXLabel."),
                _fxMultiParamsVisible = new LedAssignerControlViewModel(),
                _fxParamDisplay = new ValueDisplayStringViewModel(),
                _fxMultiParams = new ValueDisplayStringViewModel(),
                _slotAssignmentViewModel = new AssignmentViewModel(),
                _inputMeterViewModel = new MeterViewModel{MaxDisplayBars = 1},
                _outputMeterViewModel = new MeterViewModel{MaxDisplayBars = 1},
                _fxReset = new LedSwitchAssignerControlViewModel()
            );
            
            // The collection is filled completely before the AddChildren call below, so every rack
            // solo model is registered together as one group after the single controls.
            _racksMiscSoloCollection = new ObservableCollection<RacksMiscSoloViewModel>();
            // Creates one solo control per value of AssignerRegularity.PerRack.Max(),
            // numbered from 1 up to and including that maximum, so each rack index is one-based.
            for(var i = 1; i <= (int)AssignerRegularity.PerRack.Max(); i++)
            {
                RacksMiscSoloCollection.Add(new RacksMiscSoloViewModel(i));
            }
            
            base.AddChildren(RacksMiscSoloCollection);
            
        }
        
        public FxSlotViewModel SelectedFxSlot { get { return _selectedFxSlot; } }
        
        public ExtendedLabelGroupViewModel ExtendedLabels { get { return _extendedLabels; } }

        public ObservableCollection<RacksMiscSoloViewModel> RacksMiscSoloCollection { get { return _racksMiscSoloCollection;} }
        
        public EffectsContainer Effects { get { return _effects; } }
        
        public LedAssignerControlViewModel FXMultiParamsVisible { get { return _fxMultiParamsVisible; } }
        
        public ValueDisplayStringViewModel FxParamDisplay { get { return _fxParamDisplay; } }
        
        public ValueDisplayStringViewModel FxMultiParams { get { return _fxMultiParams; } }
        
        public AssignmentViewModel SlotAssignmentViewModel { get { return _slotAssignmentViewModel; } }
        
        public MeterViewModel InputMeterViewModel { get { return _inputMeterViewModel; } private set { _inputMeterViewModel = value; } }
        
        public MeterViewModel OutputMeterViewModel { get { return _outputMeterViewModel; } private set { _outputMeterViewModel = value; } }
        
        public LedSwitchAssignerControlViewModel FXReset { get { return _fxReset; } }
        
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each dictionary value is the name its control is built under inside the prefixed
            // scope. The keys are the control objects, so adding the same control twice would make
            // the Dictionary initializer throw.
            Extensions.BuildAssignerControls(assignerScope.Extend(_parentKeywords), new Dictionary<IBuildsAssignerControl, string>
            {
                {FXMultiParamsVisible, "FXMultiParamsVisible"},
                {FxParamDisplay, "FXParamDisplay"},
                {FxMultiParams, "FXMultiParams"},
                {SlotAssignmentViewModel, "FXSlotAssignment"},
                {InputMeterViewModel, "FXInputMeter"},
                {OutputMeterViewModel, "FXOutputMeter"},
                {FXReset, "FXReset"},
            });

            // The slot and effects children are loaded into a freshly extended prefixed scope
            // after the direct controls are built, so they share the same keyword root.
            Extensions.Load(assignerScope.Extend(_parentKeywords),
                SelectedFxSlot,
                Effects);

            // The whole collection is handed over at once, so each one-based rack solo model is
            // loaded under the same prefixed scope as the other children.
            Extensions.Load(assignerScope.Extend(_parentKeywords), RacksMiscSoloCollection);
        }
    }
}

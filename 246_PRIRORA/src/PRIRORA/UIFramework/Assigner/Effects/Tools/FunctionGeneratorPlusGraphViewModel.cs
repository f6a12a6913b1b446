using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.UIFramework.Assigner.Effects.Tools
{
    public class FunctionGeneratorPlusGraphViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region (Public) Instance Properties (Complex Types)

        //Summary
        //  Configurer interface enables direct property binding between the
        //  FunctionGeneratorPlusControl and this view-model, but avoids the need for the
        //  FunctionGeneratorPlus data and view-model to depend upon each other directly.
        //  Set by constructor parameter and never change.
        //
        public IConfiguresFunctionGeneratorPlusGraphViewModel Configurer { get; private set; }

        public LedSwitchAssignerControlViewModel InState { get; private set; }
        public EnumAssignerControlViewModel<GeneratorFunction> FunctionType { get; private set; }

        //Summary
        //  Output graph calc.
        //  Set by public property setter.
        //
        public FuncGenPlusGraphCalc GraphCalc
        {
            get => _graphCalc;

            // Replacing the calc always notifies, since bindings read the whole object rather than
            // a single value.
            private set
            {
                _graphCalc = value;
                OnPropertyChanged(nameof(GraphCalc));
            }
        }

        //Summary
        //  Fill colour to be used to display indication of which function type has been
        //  selected.
        //  Set by public property setter.
        //
        public LedColourType GraphFillColour
        {
            get => _graphFillColour;
            set
            {
                // Raises a change notification only on a real change, so repeated recolouring with
                // the same function type does not redraw.
                if (_graphFillColour != value) {
                    _graphFillColour = value;
                    OnPropertyChanged(nameof(GraphFillColour));
                }
            }
        }

        #endregion

        #region Constructors

        //Summary
        // Constructor.
        //
        public FunctionGeneratorPlusGraphViewModel(
            IConfiguresFunctionGeneratorPlusGraphViewModel configurer) //Collection of configuration info and access to events.
        {
            Configurer = configurer;

            AddChildren(
                InState = new LedSwitchAssignerControlViewModel(),
                FunctionType = new EnumAssignerControlViewModel<GeneratorFunction>());

            // Each function type change pushes the new type into the graph calc and recolours the
            // fill.
            FunctionType.ValueChanged += FunctionTypeSelectionChanged;

            UpdateGraphFillColour();

            // The calc is built after the fill colour is set and before the gain and band-pass
            // values are copied in, so those copies at the end of the constructor land on this
            // instance.
            GraphCalc = new FuncGenPlusGraphCalc(configurer.NumPlotValues,
                                                 configurer.MinGraphDisplayFreqHz,
                                                 configurer.MaxGraphDisplayFreqHz,
                                                 configurer.MinGraphDisplayGainDb,
                                                 configurer.MaxGraphDisplayGainDb);

            configurer.GainChanged += GainChanged;
            configurer.BandPassInChanged += BandPassInChanged;

            // Seed the calc with the current gain and band-pass state; the handlers above only
            // fire on later changes.
            GraphCalc.GainDb = Configurer.GainDb;
            GraphCalc.BandPassInState = Configurer.BandPassInState;
        }

        #endregion

        #region (Private) Instance Data

        //Summary
        //  Lookup colour to be used by the display to indicate which function type within
        //  the function generator has been selected.
        //
        private static readonly Dictionary<GeneratorFunction, LedColourType> _functionTypeColours = new Dictionary<GeneratorFunction, LedColourType> {
            { GeneratorFunction.Generate1KTone, LedColourType.White },
            { GeneratorFunction.GeneratePinkNoise, LedColourType.Magenta },
            { GeneratorFunction.GenerateWhiteNoise, LedColourType.Green },
            { GeneratorFunction.GenerateVariableTone, LedColourType.Red }
        };

        #endregion

        #region (Private) Instance Methods

        //Summary
        //  To be called when the graph fill colour should be updated.
        //
        private void UpdateGraphFillColour()
        {
            // A function type with no entry in the table, including an unset value, falls back to
            // Off rather than throwing.
            if (_functionTypeColours.TryGetValue(FunctionType.Value, out LedColourType ledColourType) == false) {
                ledColourType = LedColourType.NotSet;
            }

            GraphFillColour = ledColourType;
        }

        private void GainChanged()
        {
            //To be used if the gain control range is to change in future.

            GraphCalc.GainDb = Configurer.GainDb;
        }

        private void BandPassInChanged()
        {
            //To be used if the Bandpass In observed signal is to change in future.

            GraphCalc.BandPassInState = Configurer.BandPassInState;
        }

        #endregion

        #region Event Handling

        private void FunctionTypeSelectionChanged(object sender, EventArgs e)
        {
            GraphCalc.FunctionType = FunctionType.Value;
            UpdateGraphFillColour();
        }

        private void BandPassCentreFreqDisplayChanged(object sender, ValueEventArgs e)
        {
            // Only real-valued display events move the graph; any other ValueEventArgs is ignored.
            if (e is RealValueEventArgs real) {
                // The update goes through UpdateUI so the graph calc is written in the UI context
                // used by the container.
                UpdateUI(() => GraphCalc.BandPassCentreFreqHz = real.RealValue, false);
                return;
            }
        }

        private void BandPassBandwidthDisplayChanged(object sender, ValueEventArgs e)
        {
            if (e is RealValueEventArgs real) {
                UpdateUI(() => GraphCalc.BandPassBandwidthOct = real.RealValue, false);
                return;
            }
        }

        #endregion

        #region (Public) Instance Methods

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Children must be loaded into the scope before their assigner controls are built from
            // it.
            LoadAllScopedChildren(assignerScope);

            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> {
                { InState,        "InState" },
                { FunctionType,   "FunctionType" }
            });

            // The band-pass controls are built here rather than in the constructor because their
            // names come from the scope prefix, e.g. prefix plus "BandPassCentreFreq".
            _bandPassCentreFreqControl = new EventAssignerControl((assignerScope.NamePrefix + "BandPassCentreFreq"), //e.g. "DeviceName.Shx?.Altiverb.Out?.Algorithm.FG?.BandPassCentreFreq."
                                                                   assignerScope.Regularity,
                                                                   assignerScope.Regular,
                                                                   assignerScope.Index);
            _bandPassCentreFreqControl.DisplayChanged += BandPassCentreFreqDisplayChanged;

            _bandPassBandwidthControl = new EventAssignerControl((assignerScope.NamePrefix + "BandPassBandwidth"), //e.g. "DeviceName.Shx?.Altiverb.Out?.Algorithm.FG?.BandPassBandwidth."
                                                                  assignerScope.Regularity,
                                                                  assignerScope.Regular,
                                                                  assignerScope.Index);
            _bandPassBandwidthControl.DisplayChanged += BandPassBandwidthDisplayChanged;
        }

        #endregion

        #region (Private) Instance Data

        private EventAssignerControl                           _bandPassCentreFreqControl;
        private EventAssignerControl                           _bandPassBandwidthControl;
        private FuncGenPlusGraphCalc                           _graphCalc;
        private LedColourType                                  _graphFillColour;

        #endregion
    }
}

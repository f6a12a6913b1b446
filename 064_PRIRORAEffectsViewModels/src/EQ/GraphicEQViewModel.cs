/*
 * A 32-band graphic EQ built from node bands, with selectable scale range options and Q options.
 * Three range options (6, 12 and 18) are added as children, and a switch-state change on any of
 * them copies that option's range into ScaleRange, which notifies listeners only when the value
 * actually changes. The effect type and band limit are set once at construction. DspUsage starts
 * null, and a derived type may supply one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.Effects.ViewModels.EQ
{
    public class GraphicEQViewModel : BandedEQViewModel
    {
        /// <summary>
        /// The number of bands that BuildBands always creates, whatever maxActiveBands is.
        /// </summary>
        public const int NumberOfBands = 32;

        readonly ObservableCollection<ScaleRangeOptionViewModel> _scaleRangeOptions;
        readonly QOptionsViewModel _qOptions;

        /// <summary>
        /// Stays 0 until an option switch fires, because the constructor does not select any range.
        /// </summary>
        int _scaleRange;
        EffectsRackType _effectType;
        DspUsageViewModel _dspUsage;
        int _maxActiveBands;

        #region Construction
        public GraphicEQViewModel(EffectsRackType effectsRackType, int maxActiveBands = NumberOfBands)
            : base(BuildBands())
        {
            EffectType = effectsRackType;
            // Left null here; MEQViewModel assigns one and adds it as a child.
            DspUsage = null;
            // Defaults to NumberOfBands; it is only stored here and does not reduce the number of
            // bands built.
            MaxActiveBands = maxActiveBands;

            AddChildren(_scaleRangeOptions = new ObservableCollection<ScaleRangeOptionViewModel>(new []
            {
                new ScaleRangeOptionViewModel(6),
                new ScaleRangeOptionViewModel(12),
                new ScaleRangeOptionViewModel(18)
            }));

            // Subscribes only after the options exist, so each range switch can update ScaleRange.
            foreach (ScaleRangeOptionViewModel option in ScaleRangeOptions)
                option.SwitchStateChanged += OnScaleRangeOptionSwitchStateChanged;

            AddChildren(_qOptions = new QOptionsViewModel());
        }
        #endregion // Construction

        #region Model Properties

        public string MultiBandEq8Image => @"EQ\GFlex\Gflex-8-57.png";
        public string MultiBandEq16Image => @"EQ\GFlex\Gflex-16-57.png";
        public string MultiBandEq24Image => @"EQ\GFlex\Gflex-24-57.png";
        public string MultiBandEq32Image => @"EQ\GFlex\Gflex-32-57.png";

        public EffectsRackType EffectType
        {
            get => _effectType;
            private set => _effectType = value;
        }

        /// <summary>
        /// Static because it runs inside the base constructor call, before this instance is set up;
        /// it yields NodeBandViewModel instances numbered 1 through 32.
        /// </summary>
        static IEnumerable<BandViewModel> BuildBands()
        {
            return Enumerable.Range(1, NumberOfBands).Select(number => new NodeBandViewModel(number));
        }

        public DspUsageViewModel DspUsage
        {
            get => _dspUsage;
            set => _dspUsage = value;
        }

        public int MaxActiveBands
        {
            get => _maxActiveBands;
            private set => _maxActiveBands = value;
        }

        public int ScaleRange
        {
            get => _scaleRange;
            private set
            {
                // For example, a second switch event from the 12 option leaves ScaleRange at 12
                // and raises no notification.
                if (_scaleRange != value)
                {
                    _scaleRange = value;
                    OnPropertyChanged(nameof(ScaleRange));
                }
            }
        }
        public ObservableCollection<ScaleRangeOptionViewModel> ScaleRangeOptions => _scaleRangeOptions;
 
        public QOptionsViewModel QOptions => _qOptions;
        #endregion // Model Properties

        #region Event Handlers

        /// <summary>
        /// Takes the sender's Range without checking its new switch state, and assumes the sender
        /// is a ScaleRangeOptionViewModel.
        /// </summary>
        void OnScaleRangeOptionSwitchStateChanged(object sender, EventArgs e)
        {
            var scaleRangeOption = sender as ScaleRangeOptionViewModel;
            ScaleRange = scaleRangeOption.Range;
        }

        #endregion // Event Handlers
    }
}

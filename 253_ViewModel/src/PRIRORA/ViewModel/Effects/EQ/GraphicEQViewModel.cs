/*
 * Builds a graphic equalizer from a fixed set of 32 numbered node bands and adds scale range
 * options, Q options and the effect type around them. The bands come from a static factory because
 * a base constructor argument cannot use instance members. Each of the three scale range options
 * reports switch changes to one handler. That handler copies the option's range into ScaleRange,
 * which raises a property change only when the value differs. MaxActiveBands and DspUsage are set
 * here, and a derived constructor may replace DspUsage after this one runs.
 */
namespace PRIRORA.ViewModel.Effects.EQ
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using NetworkTypes;
    using UIFramework;

    public class GraphicEQViewModel : BandedEQViewModel
    {
        public const int NumberOfBands = 32;
        readonly ReadOnlyCollection<ScaleRangeOptionViewModel> scaleRangeOptions;
        readonly QOptionsViewModel qOptions;
        /// <summary>
        /// Stays 0 until an option reports a switch change.
        /// </summary>
        int scaleRange;
        EffectsRackType effectType;
        DspUsageViewModel dspUsage;
        /// <summary>
        /// Defaults to NumberOfBands when the caller passes no limit.
        /// </summary>
        int maxActiveBands;

        public GraphicEQViewModel(
            EffectsRackType effectsRackType,
            int maxActiveBands = NumberOfBands)
            : base(InitialiseEQBands())
        {
            this.EffectType = effectsRackType;
            this.DspUsage = null; // Not shown on G-Flex

            this.MaxActiveBands = maxActiveBands;

            var scaleRangeOptions =
                new ReadOnlyCollection<ScaleRangeOptionViewModel>(
                    new[]
                    {
                        new ScaleRangeOptionViewModel(6),
                        new ScaleRangeOptionViewModel(12),
                        new ScaleRangeOptionViewModel(18)
                    });
            this.scaleRangeOptions = scaleRangeOptions;
            this.AddChildren(scaleRangeOptions);

            foreach (var option in this.ScaleRangeOptions)
            {
                option.SwitchStateChanged += this.OnScaleRangeOptionSwitchStateChanged;
            }

            this.AddChildren(
                this.qOptions = new QOptionsViewModel()
            );
        }

        // ReSharper disable once UnusedMember.Global
        public string MultiBandEq8Image => @"EQ\GFlex\Gflex-8-57.png";
        // ReSharper disable once UnusedMember.Global
        public string MultiBandEq16Image => @"EQ\GFlex\Gflex-16-57.png";
        // ReSharper disable once UnusedMember.Global
        public string MultiBandEq24Image => @"EQ\GFlex\Gflex-24-57.png";
        // ReSharper disable once UnusedMember.Global
        public string MultiBandEq32Image => @"EQ\GFlex\Gflex-32-57.png";

        public EffectsRackType EffectType
        {
            get
            {
                return this.effectType;
            }
            private set
            {
                this.effectType = value;
            }
        }

        static IEnumerable<BandViewModel> InitialiseEQBands()
        {
            // Yields bands numbered 1 to 32, one NodeBandViewModel each, as a deferred sequence
            // handed to the base constructor.
            return Enumerable.Range(1, NumberOfBands).Select(CreateBand);
        }

        public DspUsageViewModel DspUsage
        {
            get { return this.dspUsage; }
            set { this.dspUsage = value; }
        }

        public int MaxActiveBands
        {
            get { return this.maxActiveBands; }
            private set { this.maxActiveBands = value; }
        }

        public int ScaleRange
        {
            get { return this.scaleRange; }
            private set
            {
                // Skipping equal values means that reselecting the current range raises no
                // PropertyChanged.
                if (this.scaleRange == value)
                {
                    return;
                }

                this.scaleRange = value;
                this.OnPropertyChanged("ScaleRange");
            }
        }

        public ReadOnlyCollection<ScaleRangeOptionViewModel> ScaleRangeOptions
        {
            get { return this.scaleRangeOptions; }
        }

        public QOptionsViewModel QOptions
        {
            get { return this.qOptions; }
        }

        void OnScaleRangeOptionSwitchStateChanged(
            object sender,
            EventArgs e)
        {
            // The handler does not read the option's switch state, so any change on an option sets
            // ScaleRange to that option's Range; for example, switching the 12 option gives 12.
            var option = sender as ScaleRangeOptionViewModel;
            this.ScaleRange = option.Range;
        }

        static NodeBandViewModel CreateBand(int number)
        { 
            return new NodeBandViewModel(number);
        }
    }
}

/*
 * Builds the view models for a compact dynamic EQ screen. The constructor picks an EffectsRackType
 * from the requested band count, creates one child view model for each switch, knob, label and
 * meter, and passes them all to AddChildren. LoadInScope later pairs those same child instances
 * with string names and hands the map to AssignerScope.BuildAssignerControls. All four band and
 * meter sets are created whatever the band count. Only NumberOfBands and EffectType vary between
 * instances, and the image properties return fixed relative paths.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Effects.ViewModels.Dynamics
{
    public class DynamicEqSmallScreenViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Backing field for NumberOfBands. Code writes it only through the property setter, so the
        /// change notification always fires.
        /// </summary>
        private int numberOfBands;

        /// <summary>
        /// Only 1 and 2 change the effect type. The default 4 and any other value, including 0, 3
        /// or negatives, leave it at DynamicEQ, and NumberOfBands stores the value unchecked. For
        /// example, passing 2 gives DynamicEQ2 with NumberOfBands 2, while passing 3 gives
        /// DynamicEQ with NumberOfBands 3.
        /// </summary>
        public DynamicEqSmallScreenViewModel(int numberOfBands = 4)
        {
            EffectType = EffectsRackType.DynamicEQ;

            // The two checks cannot both match, so at most one of them overrides the DynamicEQ
            // default set above.
            if (numberOfBands == 1)
            {
                EffectType = EffectsRackType.DynamicEQ1;
            }
            if (numberOfBands == 2)
            {
                EffectType = EffectsRackType.DynamicEQ2;
            }

            // Set through the property rather than the field, so the NumberOfBands change
            // notification is raised during construction as well.
            NumberOfBands = numberOfBands;

            // Each assignment expression evaluates to the new instance, so the property and the
            // object passed to AddChildren are one and the same. All 31 children are created every
            // time, including Band3, Band4, Meter3 and Meter4 when only one or two bands are
            // requested.
            AddChildren(UseExternalKey = new LedSwitchAssignerControlViewModel(),
            ScSolo = new LedSwitchAssignerControlViewModel(),
            Bell = new LedSwitchAssignerControlViewModel(),
            LShelf = new LedSwitchAssignerControlViewModel(),
            HShelf = new LedSwitchAssignerControlViewModel(),

            Band1Reset = new LedSwitchAssignerControlViewModel(),
            Band1Select = new LedSwitchAssignerControlViewModel(),

            Band2Reset = new LedSwitchAssignerControlViewModel(),
            Band2Select = new LedSwitchAssignerControlViewModel(),

            Band3Reset = new LedSwitchAssignerControlViewModel(),
            Band3Select = new LedSwitchAssignerControlViewModel(),

            Band4Reset = new LedSwitchAssignerControlViewModel(),
            Band4Select = new LedSwitchAssignerControlViewModel(),

            Freq = new RealAssignerControlViewModel(),
            Q = new RealAssignerControlViewModel(),
            Gain = new RealAssignerControlViewModel(),
            Threshold = new RealAssignerControlViewModel(),
            Ratio = new RealAssignerControlViewModel(),
            Attack = new RealAssignerControlViewModel(),
            Release = new RealAssignerControlViewModel(),

            FreqDisplay = new LabelDisplayViewModel(),
            QDisplay = new LabelDisplayViewModel(),
            GainDisplay = new LabelDisplayViewModel(),
            ThresholdDisplay = new LabelDisplayViewModel(),
            RatioDisplay = new LabelDisplayViewModel(),
            AttackDisplay = new LabelDisplayViewModel(),
            ReleaseDisplay = new LabelDisplayViewModel(),
                
            Meter1 = new MeterViewModel(),
            Meter2 = new MeterViewModel(),
            Meter3 = new MeterViewModel(),
            Meter4 = new MeterViewModel()
            );
        }
#region Images

        /// <summary>
        /// Each of the three image properties returns a constant, backslash-separated relative
        /// path, whatever the value of NumberOfBands.
        /// </summary>
        public string DynamicEq1BandImage
        {
            get
            {
                return "Dynamics\\DynamicEQ\\Dyn-EQ-1-57.png";
            }
        }

        public string DynamicEq2BandImage
        {
            get
            {
                return "Dynamics\\DynamicEQ\\Dyn-EQ-2-57.png";
            }
        }

        public string DynamicEq4BandImage
        {
            get
            {
                return "Dynamics\\DynamicEQ\\Dyn-EQ-4-57.png";
            }
        }
#endregion

#region Controls

        /// <summary>
        /// Private setters mean these are assigned only in the constructor, so LoadInScope maps
        /// exactly the objects that were registered with AddChildren.
        /// </summary>
        public LedSwitchAssignerControlViewModel UseExternalKey { get; private set; }
        public LedSwitchAssignerControlViewModel ScSolo { get; private set; }
        public LedSwitchAssignerControlViewModel Bell { get; private set; }
        public LedSwitchAssignerControlViewModel LShelf { get; private set; }
        public LedSwitchAssignerControlViewModel HShelf { get; private set; }

        public LedSwitchAssignerControlViewModel Band1Select { get; private set; }
        public LedSwitchAssignerControlViewModel Band2Select { get; private set; }
        public LedSwitchAssignerControlViewModel Band3Select { get; private set; }
        public LedSwitchAssignerControlViewModel Band4Select { get; private set; }

        public LedSwitchAssignerControlViewModel Band1Reset { get; private set; }
        public LedSwitchAssignerControlViewModel Band2Reset { get; private set; }
        public LedSwitchAssignerControlViewModel Band3Reset { get; private set; }
        public LedSwitchAssignerControlViewModel Band4Reset { get; private set; }

        public RealAssignerControlViewModel Freq { get; private set; }
        public RealAssignerControlViewModel Q { get; private set; }
        public RealAssignerControlViewModel Gain { get; private set; }
        public RealAssignerControlViewModel Threshold { get; private set; }
        public RealAssignerControlViewModel Ratio { get; private set; }
        public RealAssignerControlViewModel Attack { get; private set; }
        public RealAssignerControlViewModel Release { get; private set; }

        public LabelDisplayViewModel FreqDisplay { get; private set; }
        public LabelDisplayViewModel QDisplay { get; private set; }
        public LabelDisplayViewModel GainDisplay { get; private set; }
        public LabelDisplayViewModel ThresholdDisplay { get; private set; }
        public LabelDisplayViewModel RatioDisplay { get; private set; }
        public LabelDisplayViewModel AttackDisplay { get; private set; }
        public LabelDisplayViewModel ReleaseDisplay { get; private set; }

        public MeterViewModel Meter1 { get; private set; }
        public MeterViewModel Meter2 { get; private set; }
        public MeterViewModel Meter3 { get; private set; }
        public MeterViewModel Meter4 { get; private set; }

#endregion

        /// <summary>
        /// Fixed at construction from the band count and never changed afterwards.
        /// </summary>
        public EffectsRackType EffectType { get; private set; }

        /// <summary>
        /// The setter raises the notification on every assignment, even when the value does not
        /// change.
        /// </summary>
        public int NumberOfBands
        {
            get
            {
                return numberOfBands;
            }
            set
            {
                numberOfBands = value;
                OnPropertyChanged("NumberOfBands");
            }
        }

        /// <summary>
        /// Keys the dictionary by the child instances themselves, giving each of the 31 children
        /// created in the constructor exactly one name. Because the keys are object instances,
        /// every child must be a distinct object, or the collection initializer throws
        /// ArgumentException on the repeated key. The reset and select switches of each band share
        /// a dotted prefix, for example F1Button. The method is virtual, so a derived class can
        /// supply its own mapping.
        /// </summary>
        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls
                (
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        { UseExternalKey, "UseExternalKeyButton" },
                        { ScSolo, "SideChainSoloButton" },
                        { Bell, "Bell" },
                        { LShelf, "LShelf" },
                        { HShelf, "HShelf" },

                        { Band1Reset, "F1Button.PressHoldButton" },
                        { Band1Select, "F1Button.BandSelect" },

                        { Band2Reset, "F2Button.PressHoldButton" },
                        { Band2Select, "F2Button.BandSelect" },

                        { Band3Reset, "F3Button.PressHoldButton" },
                        { Band3Select, "F3Button.BandSelect" },

                        { Band4Reset, "F4Button.PressHoldButton" },
                        { Band4Select, "F4Button.BandSelect" },

                        { Freq, "Freq" },
                        { Q, "Q" },
                        { Gain, "Gain" },
                        { Threshold, "Threshold" },
                        { Ratio, "Ratio" },
                        { Attack, "Attack" },
                        { Release, "Release" },

                        { FreqDisplay, "FreqDisplay" },
                        { QDisplay, "QDisplay" },
                        { GainDisplay, "GainDisplay" },
                        { ThresholdDisplay, "ThresholdDisplay" },
                        { RatioDisplay, "RatioDisplay" },
                        { AttackDisplay, "AttackDisplay" },
                        { ReleaseDisplay, "ReleaseDisplay" },

                        { Meter1, "Meter1" },
                        { Meter2, "Meter2" },
                        { Meter3, "Meter3" },
                        { Meter4, "Meter4" }
                    }
                );
        }
    }
}

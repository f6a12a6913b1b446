/*
 * Builds the view model for a small reverb hall screen: the constructor creates thirteen
 * real-valued assigner controls, five LED switch controls and thirteen label displays, registers
 * them all as children in one AddChildren call, and keeps each one in a property that the XAML
 * binds to. LoadInScope later hands the same thirty-one objects, each paired with a string name,
 * to the assigner scope, which builds the assigner controls from that mapping. Because the
 * dictionary keys are the property values, the constructor's assignments must be in place before
 * LoadInScope runs. The image properties only supply fixed relative paths for the view.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Effects.ViewModels.Reverb
{
    public class ReverbHallSmallScreenViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Stores the rack type first, then creates every child inside the array initializer, so
        /// each property is assigned and registered in the same step. Nothing else in this class
        /// reads verbType.
        /// </summary>
        public ReverbHallSmallScreenViewModel(EffectsRackType verbType)
        {
            VerbType = verbType;

            // add our children :
            AddChildren(new UIFramework.ViewModel[]
            {
                Mix                   = new RealAssignerControlViewModel(),
                PreDelay              = new RealAssignerControlViewModel(),
                ErVerbMix             = new RealAssignerControlViewModel(),
                VerbSize              = new RealAssignerControlViewModel(),
                VerbDecay             = new RealAssignerControlViewModel(),
                VerbDampLo            = new RealAssignerControlViewModel(),
                VerbDampHi            = new RealAssignerControlViewModel(),
                ErSize                = new RealAssignerControlViewModel(),
                ErDensity             = new RealAssignerControlViewModel(),
                ErLength              = new RealAssignerControlViewModel(),
                ErCurve               = new RealAssignerControlViewModel(),
                ErDampLo              = new RealAssignerControlViewModel(),
                ErDampHi              = new RealAssignerControlViewModel(),
                ErTypeAmbient         = new LedSwitchAssignerControlViewModel(),
                ErTypeTight           = new LedSwitchAssignerControlViewModel(),
                ErTypeCathedral       = new LedSwitchAssignerControlViewModel(),
                ErTypeStadium         = new LedSwitchAssignerControlViewModel(),
                ErTypeRecordingRoom   = new LedSwitchAssignerControlViewModel(),
               	MixLabel              = new LabelDisplayViewModel(),
               	PreDelayLabel         = new LabelDisplayViewModel(), 
				ErVerbMixLabel        = new LabelDisplayViewModel(),
               	VerbSizeLabel         = new LabelDisplayViewModel(),
               	VerbDecayLabel        = new LabelDisplayViewModel(),
               	VerbDampLoLabel       = new LabelDisplayViewModel(),
               	VerbDampHiLabel       = new LabelDisplayViewModel(),
               	ErSizeLabel           = new LabelDisplayViewModel(),
               	ErDensityLabel        = new LabelDisplayViewModel(),
               	ErLengthLabel         = new LabelDisplayViewModel(),
               	ErCurveLabel          = new LabelDisplayViewModel(),
               	ErDampLoLabel         = new LabelDisplayViewModel(),
               	ErDampHiLabel         = new LabelDisplayViewModel(),
            });
        }

        /// <summary>
        /// Each image getter returns the same constant relative path on every call, with the
        /// backslash separators escaped inside an ordinary string literal. There is one visual
        /// image plus one image for each of the five early-reflection types that the LED switches
        /// select.
        /// </summary>
        public string ReverbHallVisualImage  { get { return "Reverb\\ReverbHall\\ERVrb-visual-57.png"; } }
        public string ReverbHallAmbientImage { get { return "Reverb\\ReverbHall\\ErVrb-Ambient-57.png"; } }
        public string ReverbHallCathedralImage { get { return "Reverb\\ReverbHall\\ErVrb-Cathedral-57.png"; } }
        public string ReverbHallRecordingRoomImage { get { return "Reverb\\ReverbHall\\ErVrb-RecRoom-57.png"; } }
        public string ReverbHallStadiumImage { get { return "Reverb\\ReverbHall\\ErVrb-Stadium-57.png"; } }
        public string ReverbHallTightImage { get { return "Reverb\\ReverbHall\\ErVrb-Tight-57.png"; } }

        #region View'able Children[],Props[],InnerWrappers[]
        /*
         * ... these are pretty-printed names that the XAML can bind to.
         */
        public RealAssignerControlViewModel Mix { get; private set; }
        /// <summary>
        /// The child properties have private setters, so only the constructor assigns them. That
        /// keeps every key in LoadInScope non-null and bound to the same object the view is
        /// showing.
        /// </summary>
        public RealAssignerControlViewModel PreDelay { get; private set; }
		public RealAssignerControlViewModel ErVerbMix { get; private set; }
        public RealAssignerControlViewModel VerbSize { get; private set; }
        public RealAssignerControlViewModel VerbDecay { get; private set; }
        public RealAssignerControlViewModel VerbDampLo { get; private set; }
        public RealAssignerControlViewModel VerbDampHi { get; private set; }
        public RealAssignerControlViewModel ErSize { get; private set; }
        public RealAssignerControlViewModel ErDensity { get; private set; }
        public RealAssignerControlViewModel ErLength { get; private set; }
        public RealAssignerControlViewModel ErCurve { get; private set; }
        public RealAssignerControlViewModel ErDampLo { get; private set; }
        public RealAssignerControlViewModel ErDampHi { get; private set; }
        public LabelDisplayViewModel MixLabel { get; private set; }
        public LabelDisplayViewModel PreDelayLabel { get; private set; }
        public LabelDisplayViewModel ErVerbMixLabel { get; private set; }
        public LabelDisplayViewModel VerbSizeLabel { get; private set; }
        public LabelDisplayViewModel VerbDecayLabel { get; private set; }
        public LabelDisplayViewModel VerbDampLoLabel { get; private set; }
        public LabelDisplayViewModel VerbDampHiLabel { get; private set; }
        public LabelDisplayViewModel ErSizeLabel { get; private set; }
        public LabelDisplayViewModel ErDensityLabel { get; private set; }
        public LabelDisplayViewModel ErLengthLabel { get; private set; }
        public LabelDisplayViewModel ErCurveLabel { get; private set; }
        public LabelDisplayViewModel ErDampLoLabel { get; private set; }
        public LabelDisplayViewModel ErDampHiLabel { get; private set; }		
		/// <summary>
		/// The five early-reflection type switches are LED switch controls rather than real-valued
		/// controls. Each gets its own entry and name in LoadInScope rather than one shared
		/// control.
		/// </summary>
		public LedSwitchAssignerControlViewModel ErTypeAmbient { get; private set; }
		public LedSwitchAssignerControlViewModel ErTypeTight { get; private set; }
		public LedSwitchAssignerControlViewModel ErTypeCathedral { get; private set; }
		public LedSwitchAssignerControlViewModel ErTypeStadium { get; private set; }
		public LedSwitchAssignerControlViewModel ErTypeRecordingRoom { get; private set; }
		
		/// <summary>
		/// VerbType has a public setter, unlike the children, so it can be replaced after
		/// construction. Neither the children nor the names passed to the assigner scope depend on
		/// its value here.
		/// </summary>
		public EffectsRackType VerbType {get; set;}

        #endregion

        /// <summary>
        /// Maps each child object to the name the assigner scope builds it under; the labels go in
        /// as IBuildsAssignerControl keys alongside the controls. Most names match the property
        /// names, but the damping entries spell the word out, so VerbDampLo goes in as
        /// "VerbDampingLow" and ErDampHiLabel as "ErDampingHighLabel". Renaming a property
        /// therefore does not change its name here, and each string has to be edited separately.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The collection initializer calls Dictionary.Add for each pair, so a key that
            // appeared twice would throw ArgumentException before BuildAssignerControls is
            // reached. The constructor gives every property a distinct new object, so the
            // thirty-one keys stay distinct as long as no entry is listed twice.
            assignerScope.BuildAssignerControls(
			new Dictionary<IBuildsAssignerControl, string>
            {
				{ Mix               , "Mix"                    },
				{ PreDelay          , "PreDelay"               },
				{ ErVerbMix         , "ErVerbMix"              },
				{ VerbSize          , "VerbSize"               },
				{ VerbDecay         , "VerbDecay"              },
				{ VerbDampLo        , "VerbDampingLow"         },
				{ VerbDampHi        , "VerbDampingHigh"        },
				{ ErSize            , "ErSize"                 },
				{ ErDensity         , "ErDensity"              },
				{ ErLength          , "ErLength"               },
				{ ErCurve           , "ErCurve"                },
				{ ErDampLo          , "ErDampingLow"           },
				{ ErDampHi          , "ErDampingHigh"          },
				{ ErTypeAmbient     , "ErTypeAmbient"          },
				{ ErTypeTight       , "ErTypeTight"            },
				{ ErTypeCathedral   , "ErTypeCathedral"        },
				{ ErTypeStadium     , "ErTypeStadium"          },
				{ ErTypeRecordingRoom, "ErTypeRecordingRoom"   },
				{ MixLabel          , "MixLabel"               },
				{ PreDelayLabel     , "PreDelayLabel"          },
				{ ErVerbMixLabel    , "ErVerbMixLabel"         },
				{ VerbSizeLabel     , "VerbSizeLabel"          },
				{ VerbDecayLabel    , "VerbDecayLabel"         },
				{ VerbDampLoLabel   , "VerbDampingLowLabel"    },
				{ VerbDampHiLabel   , "VerbDampingHighLabel"   },
				{ ErSizeLabel       , "ErSizeLabel"            },
				{ ErDensityLabel    , "ErDensityLabel"         },
				{ ErLengthLabel     , "ErLengthLabel"          },
				{ ErCurveLabel      , "ErCurveLabel"           },
				{ ErDampLoLabel     , "ErDampingLowLabel"      },
				{ ErDampHiLabel     , "ErDampingHighLabel"     }
            });
        }
    }
}

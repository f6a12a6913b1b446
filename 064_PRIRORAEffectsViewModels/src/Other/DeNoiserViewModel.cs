/*
 * Holds the view models for a de-noiser panel: four attack and release LED switches, a threshold
 * control, six gain controls, six range LED switches and, optionally, seven label displays. The
 * constructor creates these controls and registers them as children. LoadInScope later passes each
 * control, paired with a name string, to Extensions.BuildAssignerControls for a given
 * AssignerScope. The constructor's makeLabelViewModel argument is kept in hasLabelDisplays, and
 * both methods read it, so the displays are either created and bound together or not at all.
 * LoadInScope depends on the constructor having run, since every control it passes must be
 * non-null.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Other
{
    public class DeNoiserViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Each control field is assigned once, through its private setter, in the constructor. The
        /// references therefore do not change after construction, and the same instances that were
        /// added as children are the ones later bound in LoadInScope.
        /// </summary>
        private LedSwitchAssignerControlViewModel fastAttack;
        private LedSwitchAssignerControlViewModel slowAttack;
        private LedSwitchAssignerControlViewModel fastRelease;
        private LedSwitchAssignerControlViewModel slowRelease;
        private SelectableRealAssignerControlData threshold;
        private SelectableRealAssignerControlData gain1;
        private SelectableRealAssignerControlData gain2;
        private SelectableRealAssignerControlData gain3;
        private SelectableRealAssignerControlData gain4;
        private SelectableRealAssignerControlData gain5;
        private SelectableRealAssignerControlData gain6;
        private LedSwitchAssignerControlViewModel rangeLow;
        private LedSwitchAssignerControlViewModel rangeLowMid;
        private LedSwitchAssignerControlViewModel rangeMid;
        private LedSwitchAssignerControlViewModel rangeMidHigh;
        private LedSwitchAssignerControlViewModel rangeHigh;
        private LedSwitchAssignerControlViewModel rangeFull;
        /// <summary>
        /// The seven display fields stay null unless the constructor was given makeLabelViewModel =
        /// true. Code that reads Gain1Display through ThresholdDisplay must allow for null when the
        /// view model was built without displays.
        /// </summary>
        private LabelDisplayViewModel gain1Display;
        private LabelDisplayViewModel gain2Display;
        private LabelDisplayViewModel gain3Display;
        private LabelDisplayViewModel gain4Display;
        private LabelDisplayViewModel gain5Display;
        private LabelDisplayViewModel gain6Display;
        private LabelDisplayViewModel thresholdDisplay;
        /// <summary>
        /// Readonly copy of the constructor argument. LoadInScope reads it to decide whether the
        /// display group exists, so binding cannot disagree with what the constructor built.
        /// </summary>
        private readonly bool hasLabelDisplays;

        /// <summary>
        /// makeLabelViewModel defaults to false. For example, new DeNoiserViewModel() gets 17
        /// children and no displays, while new DeNoiserViewModel(true) gets 17 + 7 = 24 children.
        /// </summary>
        public DeNoiserViewModel(bool makeLabelViewModel = false)
        {
            this.hasLabelDisplays = makeLabelViewModel;
            // Each parenthesised assignment stores the new control through its property and also
            // evaluates to that same instance. One call therefore both sets every property and
            // registers that exact object as a child, in the order the arguments are written.
            this.AddChildren((this.FastAttack = new LedSwitchAssignerControlViewModel()), (this.SlowAttack = new LedSwitchAssignerControlViewModel()), (this.FastRelease = new LedSwitchAssignerControlViewModel()), (this.SlowRelease = new LedSwitchAssignerControlViewModel()), (this.Threshold = new SelectableRealAssignerControlData()), (this.Gain1 = new SelectableRealAssignerControlData()), (this.Gain2 = new SelectableRealAssignerControlData()), (this.Gain3 = new SelectableRealAssignerControlData()), (this.Gain4 = new SelectableRealAssignerControlData()), (this.Gain5 = new SelectableRealAssignerControlData()), (this.Gain6 = new SelectableRealAssignerControlData()), (this.RangeLow = new LedSwitchAssignerControlViewModel()), (this.RangeLowMid = new LedSwitchAssignerControlViewModel()), (this.RangeMid = new LedSwitchAssignerControlViewModel()), (this.RangeMidHigh = new LedSwitchAssignerControlViewModel()), (this.RangeHigh = new LedSwitchAssignerControlViewModel()), (this.RangeFull = new LedSwitchAssignerControlViewModel()));
            // Returning here leaves all seven display properties null. The flag is set above this
            // check so that LoadInScope sees the same value.
            if (!this.hasLabelDisplays)
                return;
            // When present, the displays are added in a second call after the 17 controls, so they
            // follow them in the order they are passed to AddChildren.
            this.AddChildren((this.Gain1Display = new LabelDisplayViewModel()), (this.Gain2Display = new LabelDisplayViewModel()), (this.Gain3Display = new LabelDisplayViewModel()), (this.Gain4Display = new LabelDisplayViewModel()), (this.Gain5Display = new LabelDisplayViewModel()), (this.Gain6Display = new LabelDisplayViewModel()), (this.ThresholdDisplay = new LabelDisplayViewModel()));
        }

        /// <summary>
        /// Fixed value that does not depend on the constructor argument or on any control state.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.DeNoiser;

        /// <summary>
        /// The properties below are plain accessors over the fields. Their private setters are used
        /// only by the constructor's assignment expressions.
        /// </summary>
        public LedSwitchAssignerControlViewModel FastAttack
        {
            get => this.fastAttack;
            private set => this.fastAttack = value;
        }

        public LedSwitchAssignerControlViewModel SlowAttack
        {
            get => this.slowAttack;
            private set => this.slowAttack = value;
        }

        public LedSwitchAssignerControlViewModel FastRelease
        {
            get => this.fastRelease;
            private set => this.fastRelease = value;
        }

        public LedSwitchAssignerControlViewModel SlowRelease
        {
            get => this.slowRelease;
            private set => this.slowRelease = value;
        }

        public SelectableRealAssignerControlData Threshold
        {
            get => this.threshold;
            private set => this.threshold = value;
        }

        public SelectableRealAssignerControlData Gain1
        {
            get => this.gain1;
            private set => this.gain1 = value;
        }

        public SelectableRealAssignerControlData Gain2
        {
            get => this.gain2;
            private set => this.gain2 = value;
        }

        public SelectableRealAssignerControlData Gain3
        {
            get => this.gain3;
            private set => this.gain3 = value;
        }

        public SelectableRealAssignerControlData Gain4
        {
            get => this.gain4;
            private set => this.gain4 = value;
        }

        public SelectableRealAssignerControlData Gain5
        {
            get => this.gain5;
            private set => this.gain5 = value;
        }

        public SelectableRealAssignerControlData Gain6
        {
            get => this.gain6;
            private set => this.gain6 = value;
        }

        public LedSwitchAssignerControlViewModel RangeLow
        {
            get => this.rangeLow;
            private set => this.rangeLow = value;
        }

        public LedSwitchAssignerControlViewModel RangeLowMid
        {
            get => this.rangeLowMid;
            private set => this.rangeLowMid = value;
        }

        public LedSwitchAssignerControlViewModel RangeMid
        {
            get => this.rangeMid;
            private set => this.rangeMid = value;
        }

        public LedSwitchAssignerControlViewModel RangeMidHigh
        {
            get => this.rangeMidHigh;
            private set => this.rangeMidHigh = value;
        }

        public LedSwitchAssignerControlViewModel RangeHigh
        {
            get => this.rangeHigh;
            private set => this.rangeHigh = value;
        }

        public LedSwitchAssignerControlViewModel RangeFull
        {
            get => this.rangeFull;
            private set => this.rangeFull = value;
        }

        public LabelDisplayViewModel Gain1Display
        {
            get => this.gain1Display;
            private set => this.gain1Display = value;
        }

        public LabelDisplayViewModel Gain2Display
        {
            get => this.gain2Display;
            private set => this.gain2Display = value;
        }

        public LabelDisplayViewModel Gain3Display
        {
            get => this.gain3Display;
            private set => this.gain3Display = value;
        }

        public LabelDisplayViewModel Gain4Display
        {
            get => this.gain4Display;
            private set => this.gain4Display = value;
        }

        public LabelDisplayViewModel Gain5Display
        {
            get => this.gain5Display;
            private set => this.gain5Display = value;
        }

        public LabelDisplayViewModel Gain6Display
        {
            get => this.gain6Display;
            private set => this.gain6Display = value;
        }

        public LabelDisplayViewModel ThresholdDisplay
        {
            get => this.thresholdDisplay;
            private set => this.thresholdDisplay = value;
        }

        /// <summary>
        /// Binds the controls in up to two BuildAssignerControls calls: first the 17 controls that
        /// always exist, then, only when displays were built, the seven labels. Keys are the
        /// control instances, and values are nameof strings equal to the property names; for
        /// example, this.Gain3 is paired with "Gain3". Renaming a property therefore changes the
        /// string passed for it.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each key is a distinct instance, so the collection initializer's Add calls never
            // meet a duplicate key. A null key would make Dictionary throw ArgumentNullException,
            // which is why every control here must already have been created by the constructor.
            Extensions.BuildAssignerControls(assignerScope, new Dictionary<IBuildsAssignerControl, string>()
      {
        {
          (IBuildsAssignerControl) this.FastAttack,
          nameof (FastAttack)
        },
        {
          (IBuildsAssignerControl) this.SlowAttack,
          nameof (SlowAttack)
        },
        {
          (IBuildsAssignerControl) this.FastRelease,
          nameof (FastRelease)
        },
        {
          (IBuildsAssignerControl) this.SlowRelease,
          nameof (SlowRelease)
        },
        {
          (IBuildsAssignerControl) this.Threshold,
          nameof (Threshold)
        },
        {
          (IBuildsAssignerControl) this.Gain1,
          nameof (Gain1)
        },
        {
          (IBuildsAssignerControl) this.Gain2,
          nameof (Gain2)
        },
        {
          (IBuildsAssignerControl) this.Gain3,
          nameof (Gain3)
        },
        {
          (IBuildsAssignerControl) this.Gain4,
          nameof (Gain4)
        },
        {
          (IBuildsAssignerControl) this.Gain5,
          nameof (Gain5)
        },
        {
          (IBuildsAssignerControl) this.Gain6,
          nameof (Gain6)
        },
        {
          (IBuildsAssignerControl) this.RangeLow,
          nameof (RangeLow)
        },
        {
          (IBuildsAssignerControl) this.RangeLowMid,
          nameof (RangeLowMid)
        },
        {
          (IBuildsAssignerControl) this.RangeMid,
          nameof (RangeMid)
        },
        {
          (IBuildsAssignerControl) this.RangeMidHigh,
          nameof (RangeMidHigh)
        },
        {
          (IBuildsAssignerControl) this.RangeHigh,
          nameof (RangeHigh)
        },
        {
          (IBuildsAssignerControl) this.RangeFull,
          nameof (RangeFull)
        }
      });
            // Without this check, the second dictionary would be built from display properties
            // that are still null, and the collection initializer would throw on the first null
            // key.
            if (!this.hasLabelDisplays)
                return;
            // The display names follow the same nameof pattern as the controls, so
            // "ThresholdDisplay" is passed for this.ThresholdDisplay.
            Extensions.BuildAssignerControls(assignerScope, new Dictionary<IBuildsAssignerControl, string>()
      {
        {
          (IBuildsAssignerControl) this.Gain1Display,
          nameof (Gain1Display)
        },
        {
          (IBuildsAssignerControl) this.Gain2Display,
          nameof (Gain2Display)
        },
        {
          (IBuildsAssignerControl) this.Gain3Display,
          nameof (Gain3Display)
        },
        {
          (IBuildsAssignerControl) this.Gain4Display,
          nameof (Gain4Display)
        },
        {
          (IBuildsAssignerControl) this.Gain5Display,
          nameof (Gain5Display)
        },
        {
          (IBuildsAssignerControl) this.Gain6Display,
          nameof (Gain6Display)
        },
        {
          (IBuildsAssignerControl) this.ThresholdDisplay,
          nameof (ThresholdDisplay)
        }
      });
        }
    }
}

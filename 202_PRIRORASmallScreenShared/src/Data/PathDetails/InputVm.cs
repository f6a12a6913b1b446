/*
 * Builds the view model for a channel's input section. It creates a fixed set of child view
 * models: LED switches, LED indicators, value displays, a meter and a reassign matrix with
 * presets. When loaded, it binds each child to an assigner control by name. The constructor only
 * creates the children and stores the regularity, so nothing is bound until Load runs. Load opens
 * one AssignerScope and binds, in order, the simple controls from a single dictionary, the matrix
 * pair, and then each value-and-string display. OptionalInstancePrefix is read only inside Load,
 * so it must be set before Load is called to affect the bound names.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.AssignerGroups;
using PRIRORA.UIFramework.Assigner;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    /// <summary>
    /// Every control property is assigned exactly once, in the constructor, and has a private
    /// setter. Load can therefore rely on all of them being non-null.
    /// </summary>
    public class InputVm : SelectablePanelViewModel
    {

        #region Constructor(s)
        public InputVm(AssignerRegularity regs)
        {
            // The regularity is kept for Load, which uses it both as the scope's Regularity and as
            // the source of its starting Regular value.
            m_rootRegularity = regs;

            // Each property is assigned inside the array initializer, so the same instance is both
            // stored on the property and registered as a child. The 6, 6 matrix size and the 4
            // preset count are fixed here and cannot change after construction.
            AddChildren(new UIFramework.ViewModel[]{
				NetworkIoMode = new LedAssignerControlViewModel(),
				InputASelect = new LedSwitchAssignerControlViewModel(),
				InputBSelect = new LedSwitchAssignerControlViewModel(),
				InputSoloA = new LedSwitchAssignerControlViewModel(),
				InputSoloB = new LedSwitchAssignerControlViewModel(),
				InputPhantomPower = new LedSwitchAssignerControlViewModel(),
				InputMonoFromL = new LedSwitchAssignerControlViewModel(),
				InputMonoFromR = new LedSwitchAssignerControlViewModel(),
				InputMonoFromLR = new LedSwitchAssignerControlViewModel(),
				InputPhaseL = new LedSwitchAssignerControlViewModel(),
				InputPhaseR = new LedSwitchAssignerControlViewModel(),
				InputMonoLRReverse = new LedSwitchAssignerControlViewModel(),
				InputPad = new LedSwitchAssignerControlViewModel(),
				LineIn = new LedSwitchAssignerControlViewModel(),
				Limiter = new LedSwitchAssignerControlViewModel(),
				Audition = new LedSwitchAssignerControlViewModel(),
				InputBackFeedTalk = new LedSwitchAssignerControlViewModel(),
				PreTrimSolo = new LedSwitchAssignerControlViewModel(),
				OnAirIndicator = new LedAssignerControlViewModel(),
				OnAirSourceOne = new LedSwitchAssignerControlViewModel(),
				OnAirSourceTwo = new LedSwitchAssignerControlViewModel(),
				OffAirIndicator = new LedAssignerControlViewModel(),
				OffAirSourceOne = new LedSwitchAssignerControlViewModel(),
				OffAirSourceTwo = new LedSwitchAssignerControlViewModel(),
				InputTone = new LedSwitchAssignerControlViewModel(),
				InputIdent = new LedSwitchAssignerControlViewModel(),
				InputSolo = new LedSwitchAssignerControlViewModel(),
				InputGain = new DisplayStringAndRealValueViewModel(),
				InputReturn = new DisplayStringAndRealValueViewModel(),
				InputTrim = new DisplayStringAndRealValueViewModel(),
				InputBalance = new DisplayStringAndRealValueViewModel(),
				OutputGain = new DisplayStringAndRealValueViewModel(),
				InputBackFeedMeter = new MeterViewModel(),
				InputReorderEnable = new LedAssignerControlViewModel(),
				InputReassignMatrix = new ReassignMatrixViewModel(6, 6),
				InputReassignMatrixPresets = new ReassignMatrixPresetsViewModel(4),
            });

            // PanelSelect is created inside this dictionary initializer instead of the AddChildren
            // array. It is reached through SelectableViewControls under the key
            // ChannelInputSelected, and Load does not bind it.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                {
                    "ChannelInputSelected", PanelSelect = new LedSwitchAssignerControlViewModel()
                }
            };
        }
        #endregion
        #region Properties
        public LedSwitchAssignerControlViewModel PanelSelect
        {
            get;
            private set;
        }

        public LedAssignerControlViewModel NetworkIoMode
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputASelect
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputBSelect
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputSoloA
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputSoloB
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputPhantomPower
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputMonoFromL
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputMonoFromR
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputMonoFromLR
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputPhaseL
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputPhaseR
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputMonoLRReverse
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputPad
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel LineIn
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel Limiter
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel Audition
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputBackFeedTalk
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel PreTrimSolo
        {
            get;
            private set;
        }

        public LedAssignerControlViewModel OnAirIndicator
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel OnAirSourceOne
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel OnAirSourceTwo
        {
            get;
            private set;
        }

        public LedAssignerControlViewModel OffAirIndicator
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel OffAirSourceOne
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel OffAirSourceTwo
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputTone
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputIdent
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel InputSolo
        {
            get;
            private set;
        }

        public DisplayStringAndRealValueViewModel InputGain
        {
            get;
            private set;
        }

        public DisplayStringAndRealValueViewModel InputReturn
        {
            get;
            private set;
        }

        public DisplayStringAndRealValueViewModel InputTrim
        {
            get;
            private set;
        }

        public DisplayStringAndRealValueViewModel InputBalance
        {
            get;
            private set;
        }

        public DisplayStringAndRealValueViewModel OutputGain
        {
            get;
            private set;
        }

        public MeterViewModel InputBackFeedMeter
        {
            get;
            private set;
        }

        public ReassignMatrixViewModel InputReassignMatrix
        {
            get;
            private set;
        }

        public ReassignMatrixPresetsViewModel InputReassignMatrixPresets
        {
            get;
            private set;
        }

        public LedAssignerControlViewModel InputReorderEnable
        {
            get;
            private set;
        }

        /// <summary>
        /// This has a public setter, unlike the other properties. Its value is read once when Load
        /// builds the scope prefix, so changing it afterwards does not rename controls that are
        /// already bound.
        /// </summary>
        public String OptionalInstancePrefix
        {
            get;
            set;
        }
        #endregion
        #region Event handling
        /// <summary>
        /// Binding order inside the scope is: the dictionary of simple controls, then the reassign
        /// matrix and its presets, then the five value displays.
        /// </summary>
        public override void Load()
        {
            // The base Load runs before any binding, so the base class's load work happens before
            // the assigner controls are built.
            base.Load();
            // The scope starts at the minimum value of the stored regularity, with Index 0. The
            // using block disposes the scope when the bindings finish, including when a binding
            // throws. String concatenation treats a null prefix as empty, so an unset
            // OptionalInstancePrefix leaves the prefix as ChannelInput.
            using (var assignerSig = new AssignerScope()
            {
                Regularity = m_rootRegularity,
                Regular = AssignerRegularityHelper.Min(m_rootRegularity),
                Index = 0,
                NamePrefix = OptionalInstancePrefix + "ChannelInput."
            })
            {
                // Each entry maps a control to its short assigner name. Several names differ from
                // the property names: InputSoloA maps to PreTrimSoloA, InputPhantomPower to
                // Plus48, and OnAirSourceOne to OnAirSrc1. Renaming a property therefore does not
                // change its binding. The dictionary is keyed by control instance, so listing the
                // same control twice throws ArgumentException while the initializer runs. The
                // value displays, the matrix pair and PanelSelect are not in this dictionary.
                assignerSig.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>()
                    {
						{NetworkIoMode, "NetworkIoMode"}
						,{InputASelect, "InputASelect"}
						,{InputSoloA, "PreTrimSoloA"}
						,{InputPhantomPower, "Plus48"}
						,{InputPad, "Pad"}
						,{LineIn, "LineIn"}
						,{Limiter, "Limiter"}
						,{InputBSelect, "InputBSelect"}
						,{InputSoloB, "PreTrimSoloB"}
						,{InputMonoFromL, "MonoL"}
						,{InputMonoFromR, "MonoR"}
						,{InputMonoFromLR, "MonoLR"}
						,{InputPhaseL, "PhaseL"}
						,{InputPhaseR, "PhaseR"}
						,{InputMonoLRReverse, "MonoLRReverse"}
						,{Audition, "Audition"}
						,{InputBackFeedTalk, "BackFeedTalk"}
						,{PreTrimSolo, "PreTrimSolo"}
						,{OnAirIndicator, "OnAir"}
						,{OnAirSourceOne, "OnAirSrc1"}
						,{OnAirSourceTwo, "OnAirSrc2"}
						,{OffAirIndicator, "OffAir"}
						,{OffAirSourceOne, "OffAirSrc1"}
						,{OffAirSourceTwo, "OffAirSrc2"}
						,{InputTone, "Tone"}
						,{InputIdent, "Ident"}
						,{InputSolo, "Solo"}
						,{InputReorderEnable, "InputReorderEnable"}
						,{InputBackFeedMeter, "BackFeedMeter"}
                    }
                );
                // The matrix and its presets are passed to the scope's own Load instead of the
                // name dictionary, and no name string is given for them here.
                assignerSig.Load(
					InputReassignMatrix
					,InputReassignMatrixPresets
				);
                // Each display is bound with two names: one for its numeric value and one for its
                // display string. For example, InputBalance uses Balance and BalanceString.
                // Property names again differ from the bound names, as with InputGain, which binds
                // to AdcGain and AdcGainString.
                InputBalance.LoadInScope(assignerSig, "Balance", "BalanceString");
                OutputGain.LoadInScope(assignerSig, "OutputGain", "OutputGainString");
                InputGain.LoadInScope(assignerSig, "AdcGain", "AdcGainString");
                // InputReturn binds to BackFeedReturn, so it belongs with the back-feed controls
                // bound above (BackFeedTalk and BackFeedMeter) rather than with the main input
                // gain.
                InputReturn.LoadInScope(assignerSig, "BackFeedReturn", "BackFeedReturnString");
                InputTrim.LoadInScope(assignerSig, "Trim", "TrimString");
            }

        }
        #endregion Event handling
    }
}

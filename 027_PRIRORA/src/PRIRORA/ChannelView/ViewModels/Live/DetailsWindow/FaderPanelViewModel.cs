/*
 * Builds the fader panel of a channel details window as a view model that owns fixed mute, solo,
 * dim, talkback, gain and level controls, plus one talkback group switch per talkback channel
 * value. The constructor registers the selection LED and adds the remaining controls as children.
 * It also hooks the LED, so that turning it on makes Fader the available preset section. Load
 * binds the lock button at the top scope and the other named controls under a "FaderControl."
 * extension, then loops over the talkback channel values using the scope index. The IUnlockable
 * state lives in a private field and is changed only through SetUnlockState.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Presets;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    /// <summary>
    /// The selection LED and the unlock state are the only state this panel holds beyond its
    /// readonly child controls.
    /// </summary>
    public class FaderPanelViewModel : SelectablePanelViewModel, IUnlockable
    {
        readonly PathPresetsViewModel _presets;

        /// <summary>
        /// Selection LED; it goes into SelectableViewControls instead of the child list, and Load
        /// gives it no assigner name.
        /// </summary>
        readonly LedSwitchAssignerControlViewModel _faderSelected = new LedSwitchAssignerControlViewModel();
        public LedSwitchAssignerControlViewModel Selected { get { return _faderSelected; } }

        public LabelDisplayViewModel FaderButtonLabel { get { return _faderButtonLabel; } }
        readonly LabelDisplayViewModel _faderButtonLabel = new LabelDisplayViewModel();

        public LedSwitchAssignerControlViewModel ResetButton { get { return _resetButton; } }
        readonly LedSwitchAssignerControlViewModel _resetButton = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel Mute { get { return _mute; } }
        readonly LedSwitchAssignerControlViewModel _mute = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel MuteSafe { get { return _muteSafe; } }
        readonly LedSwitchAssignerControlViewModel _muteSafe = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel MuteGpiLink { get { return _muteGpiLink; } }
        readonly LedSwitchAssignerControlViewModel _muteGpiLink = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel TalkBack { get { return _tbBtn; } }
        readonly LedSwitchAssignerControlViewModel _tbBtn = new LedSwitchAssignerControlViewModel();

        public Dictionary<int, LedSwitchAssignerControlViewModel> TbGroupsIn { get { return _tbGroupsIn; } }
        /// <summary>
        /// One new switch per value from AllRegulars(PerTalkbackChan), keyed by that value;
        /// ToDictionary throws ArgumentException if the sequence repeats a value.
        /// </summary>
        readonly Dictionary<int, LedSwitchAssignerControlViewModel> _tbGroupsIn = AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerTalkbackChan).ToDictionary(i => i, _ => new LedSwitchAssignerControlViewModel());

        public LedSwitchAssignerControlViewModel SoloInPlaceISO { get { return _soloInPlaceIso; } }
        readonly LedSwitchAssignerControlViewModel _soloInPlaceIso = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel SoloInPlace { get { return _soloInPlace; } }
        readonly LedSwitchAssignerControlViewModel _soloInPlace = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel Solo { get { return _solo; } }
        readonly LedSwitchAssignerControlViewModel _solo = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel FaderDim { get { return _faderDim; } }
        readonly LedSwitchAssignerControlViewModel _faderDim = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel FaderDimGpiLink { get { return _faderDimGpiLink; } }
        readonly LedSwitchAssignerControlViewModel _faderDimGpiLink = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel AutoSoloBDim { get { return _autoSoloBDim; } }
        readonly LedSwitchAssignerControlViewModel _autoSoloBDim = new LedSwitchAssignerControlViewModel();

        public SelectableRealAssignerControlData Gain { get { return _gain; } }
        readonly SelectableRealAssignerControlData _gain = new SelectableRealAssignerControlData();

        public SelectableRealAssignerControlData TalkbackDim { get { return _tbDimLevel; } }
        readonly SelectableRealAssignerControlData _tbDimLevel = new SelectableRealAssignerControlData();

        public SelectableRealAssignerControlData FaderDimLevel { get { return _faderDimLevel; } }
        readonly SelectableRealAssignerControlData _faderDimLevel = new SelectableRealAssignerControlData();

        public InputViewModel Solo1Value { get { return _solo1Value; } }
        readonly InputViewModel _solo1Value = new InputViewModel();

        public InputViewModel Solo2Value { get { return _solo2Value; } }
        readonly InputViewModel _solo2Value = new InputViewModel();

        public InputViewModel Solo1ActiveFeedPoint { get { return _solo1ActiveFeedPoint; } }
        readonly InputViewModel _solo1ActiveFeedPoint = new InputViewModel();

        public InputViewModel Solo2ActiveFeedPoint { get { return _solo2ActiveFeedPoint; } }
        readonly InputViewModel _solo2ActiveFeedPoint = new InputViewModel();
        /// <summary>
        /// The lock button is backed by _fieldBtn.
        /// </summary>
        public LedSwitchAssignerControlViewModel FaderLockButton { get { return _fieldBtn; } }

        readonly LedSwitchAssignerControlViewModel _fieldBtn = new LedSwitchAssignerControlViewModel();
        public FaderPanelViewModel(PathPresetsViewModel presets)
        {
            _presets = presets;

            // Holds only the selection LED, keyed by the name "FaderSelected".
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                { "FaderSelected", _faderSelected},
            };

            // _fieldBtn is listed with the others even though Load binds it outside the
            // FaderControl scope.
            AddChildren(

                _faderButtonLabel,
                _resetButton,
                _mute,
                _muteSafe,
                _muteGpiLink,
                _tbBtn,
                _soloInPlaceIso,
                _soloInPlace,
                _solo,
                _faderDim,
                _faderDimGpiLink,
                _autoSoloBDim,
                _fieldBtn,
                _gain,
                _tbDimLevel,
                _faderDimLevel,
                _solo1Value,
                _solo2Value,
                _solo1ActiveFeedPoint,
                _solo2ActiveFeedPoint);
            // The talkback group switches are added as a separate batch taken from the dictionary
            // values.
            AddChildren(_tbGroupsIn.Values);

            Selected.BoolLedStateChanged += OnFaderSelectedChanged;
        }

        /// <summary>
        /// Same pattern as the dynamics panel: only the LED turning on changes the presets'
        /// available section, here to Fader; turning it off leaves it unchanged.
        /// </summary>
        void OnFaderSelectedChanged(object sender, EventArgs e)
        {
            if (Selected.BoolLedState)
            {
                _presets.SetAvailableSection(PresetUISection.Fader, PresetUISection.Fader.FullDisplayName());
            }
        }

        public override void Load()
        {
            // Top-level scope with an empty NamePrefix, fixed to Regular 1 and Index 0.
            var assignerScope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerChan,
                Regular = 1,
                Index = 0,
                NamePrefix = ""
            };

            // Only the lock button is bound at this level, under its bare name without the
            // "FaderControl." segment.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>

            {
                { FaderLockButton, "FaderLockButton" },
            });


            #region Fader Control

            // Extended scope used for every other named control; it is disposed when the block
            // ends.
            using (var bayTrimScope = assignerScope.Extend("FaderControl."))
            {

                // Built before the loop below changes Index, so these controls take whatever index
                // the extended scope starts with.
                bayTrimScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>

                { 
                { FaderButtonLabel, "FaderButtonLabel" },
                { ResetButton, "ResetButton" },
                
                { Mute, "Mute" },
                { MuteSafe, "MuteSafe" },
                { MuteGpiLink, "MuteGpiLink" },
                
                { TalkBack, "TalkBack" },
                
                { SoloInPlaceISO, "SoloInPlaceISO" },
                { SoloInPlace, "SoloInPlace" },
                { Solo, "Solo" },
                { FaderDim, "FaderDim" },
                { FaderDimGpiLink, "FaderDimGpiLink" },
                { AutoSoloBDim, "AutoSoloBDim" },
                
                { Gain, "Gain" },
                { TalkbackDim, "TalkbackDim" },
                { FaderDimLevel, "FaderDimLevel" },
                
                { Solo1Value, "Solo1Value" },
                { Solo2Value, "Solo2Value" },
                { Solo1ActiveFeedPoint, "Solo1ActiveFeedPoint" },
                { Solo2ActiveFeedPoint, "Solo2ActiveFeedPoint" }
                });
                // Iterates the same sequence that built _tbGroupsIn, so TbGroupsIn[i] finds its
                // key; if the two calls yielded different values, the lookup would throw
                // KeyNotFoundException.
                foreach (var i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerTalkbackChan))
                {
                    // Every group switch gets the same name "TBGroupIn", and the index set here is
                    // what separates them. For example, values 1, 2 and 3 give three "TBGroupIn"
                    // bindings at index 1, 2 and 3, and Index is left at 3 after the loop.
                    bayTrimScope.Index = i;
                    bayTrimScope.BuildAssignerControl(TbGroupsIn[i], "TBGroupIn");
                }
            }
            #endregion
        }

        #region IUnlockable
        bool _isUnlocked;
        /// <summary>
        /// The setter is private and raises no notification, so changes from outside go through
        /// SetUnlockState.
        /// </summary>
        public bool IsUnlocked
        {
            get
            {
                return _isUnlocked;
            }

            private set
            {
                _isUnlocked = value;
            }
        }

        /// <summary>
        /// Raises PropertyChanged for "IsUnlocked" on every call, even when unlockState equals the
        /// current value.
        /// </summary>
        public void SetUnlockState(bool unlockState)
        {
            IsUnlocked = unlockState;
            OnPropertyChanged("IsUnlocked");
        }
        #endregion
    }
}

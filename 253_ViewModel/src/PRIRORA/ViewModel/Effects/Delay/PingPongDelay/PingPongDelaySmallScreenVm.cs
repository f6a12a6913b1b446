using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Delay.PingPongDelay
{
    /// <summary>
    /// View model for the SmallScreenView.
    /// </summary>
    public class PingPongDelaySmallScreenVm : ContainerViewModel, ILoadsInAssignerScope
    {
        private bool TextTreatmentUsesSeparateControls;

        /// <summary>
        /// Defaults to true; the parameterless constructor passes the same value explicitly.
        /// </summary>
        public PingPongDelaySmallScreenVm(bool valueAndUnitsTextStyledTogether = true)
        {
            // The flag is stored as given and later copied to each display string's
            // InputTextIncludesUnits, so true means input text carries its units.
            TextTreatmentUsesSeparateControls = valueAndUnitsTextStyledTogether;

            // Every child is created here, so all properties are non-null before LoadInScope runs.
            AddChildren
            (
                Mix = new DisplayStringAndRealValueViewModel(),
                DelayTime = new DisplayStringAndRealValueViewModel(),
                DelayTimeOffset = new DisplayStringAndRealValueViewModel(),
                Feedback = new DisplayStringAndRealValueViewModel(),
                Width = new DisplayStringAndRealValueViewModel(),
                LrFlip = new LedSwitchAssignerControlViewModel(),
                Tempo = new TempoButtonViewModel(),
                TempoLink = new LedSwitchAssignerControlViewModel(),
                BPM = new BPMViewModel(),
                NoteValue = new EnumValueAssignerControlViewModel()
            );
        }

        public PingPongDelaySmallScreenVm()
            : this(valueAndUnitsTextStyledTogether: true)
        { }

         #region Properties

        public DisplayStringAndRealValueViewModel Mix { get; private set; }
        public DisplayStringAndRealValueViewModel DelayTime { get; private set; }
        public DisplayStringAndRealValueViewModel DelayTimeOffset { get; private set; }
        public DisplayStringAndRealValueViewModel Feedback { get; private set; }
        public DisplayStringAndRealValueViewModel Width { get; private set; }
        public LedSwitchAssignerControlViewModel LrFlip { get; private set; }
        public TempoButtonViewModel Tempo { get; private set; }
        public LedSwitchAssignerControlViewModel TempoLink { get; private set; }
        public BPMViewModel BPM { get; private set; }
        public EnumValueAssignerControlViewModel NoteValue { get; private set; }

        /// <summary>
        /// Image for small screen effect name bar in effect window
        /// </summary>
        public string PingPongDelayImage => @"Delay\PingPong\PPDel_57.png";

        #endregion

        #region Methods

        /// <summary>
        /// Loads the five value controls against named parameters and labels, applies the units
        /// setting, and then builds the switch, tempo and note controls in the scope.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
			// Controls always appear in the order that parameters are loaded in the device and should 
			// match the cat file for the effect or they will be loaded to the wrong controls.

            #region Setup Data Models

			Mix.LoadInScope( assignerScope, "Mix", "MixLabel" );
			DelayTime.LoadInScope( assignerScope, "DelayTime", "DelayTimeLabel" );
			DelayTimeOffset.LoadInScope( assignerScope, "DelayTimeOffset", "DelayTimeOffsetLabel" );
			Feedback.LoadInScope( assignerScope, "Feedback", "FeedbackLabel" );
			Width.LoadInScope( assignerScope, "Width", "WidthLabel" );


			// Runs after the data models are loaded, so the setting applies to display strings
			// that LoadInScope has already bound.
			Mix.DisplayString.InputTextIncludesUnits = TextTreatmentUsesSeparateControls;
			DelayTime.DisplayString.InputTextIncludesUnits = TextTreatmentUsesSeparateControls;
			DelayTimeOffset.DisplayString.InputTextIncludesUnits = TextTreatmentUsesSeparateControls;
			Feedback.DisplayString.InputTextIncludesUnits = TextTreatmentUsesSeparateControls;
			Width.DisplayString.InputTextIncludesUnits = TextTreatmentUsesSeparateControls;
            #endregion

            #region Build Assigner Controls

            // Display lists all controls in the order added in this dictionary, so animations that mirror 
            // animations for other effects should generally add their controls in the same order, except
            // in terms of controls that should be on all pages.
            var assignerControls = new Dictionary<IBuildsAssignerControl, string>
            {
                {LrFlip,                "LRFlip"},
                {Tempo,                 "Tempo"},
                {TempoLink,             "TempoLink"},
                {BPM,                   "BPM"},
                {NoteValue,             "NoteValue"}
            };
            
            // The dictionary order sets the order the display lists these controls in; the five
            // values loaded above are not part of this list.
            assignerScope.BuildAssignerControls(assignerControls);

            #endregion
        }

        #endregion
    }
}

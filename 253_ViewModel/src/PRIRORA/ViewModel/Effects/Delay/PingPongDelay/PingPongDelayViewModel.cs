/*
 * Sets up the ping-pong delay effect's controls for the assigner. The constructor creates ten
 * child controls and registers them with AddChildren, and LoadInScope later passes each one to the
 * assigner scope under a parameter name. Five children are real-valued selectable controls and
 * five are switch, tempo, BPM and note-value controls. LoadInScope depends on the properties the
 * constructor fills.
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Effects.Delay.PingPongDelay
{
    /// <summary>
    /// View model for the SmallScreenView (SmallScreenView.xaml).  
    /// </summary>
    public class PingPongDelayViewModel : ContainerViewModel, UIFramework.Assigner.ILoadsInAssignerScope
    {
        public PingPongDelayViewModel()
        {           
            // Each property is assigned inside the argument list, so it already holds its instance
            // when that instance is registered as a child.
            AddChildren
            (
                Mix = new SelectableRealAssignerControlData(),
                DelayTime = new SelectableRealAssignerControlData(),
                DelayTimeOffset = new SelectableRealAssignerControlData(),
                Feedback = new SelectableRealAssignerControlData(),
                Width = new SelectableRealAssignerControlData(),
                LRFlip = new LedSwitchAssignerControlViewModel(),
                Tempo = new TempoButtonViewModel(), 
                BPM = new BPMViewModel(), 
                NoteValue = new EnumValueAssignerControlViewModel(),
                TempoLink = new LedSwitchAssignerControlViewModel()
            );
        }

        #region Properties
        /// <summary>
        /// Computed on every read rather than stored, so it is fixed at PingPongDelay for every
        /// instance.
        /// </summary>
        public EffectsRackType EffectType { get { return EffectsRackType.PingPongDelay; } }
        public SelectableRealAssignerControlData Mix { get; private set; }
        public SelectableRealAssignerControlData DelayTime { get; private set; }
        public SelectableRealAssignerControlData DelayTimeOffset { get; private set; }
        public SelectableRealAssignerControlData Feedback { get; private set; }
        public SelectableRealAssignerControlData Width { get; private set; }
        public LedSwitchAssignerControlViewModel LRFlip { get; private set; }
        public TempoButtonViewModel Tempo { get; private set; }
        public BPMViewModel BPM { get; private set; }
        public EnumValueAssignerControlViewModel NoteValue { get; private set; }
        public LedSwitchAssignerControlViewModel TempoLink { get; private set; }

        #endregion

        #region ILoadsInAssignerScope Members
        
        public void LoadInScope(AssignerScope assignerScope)
        {
                   // Each key is a distinct child created in the constructor. The collection
                   // initializer calls Dictionary.Add, so repeating a key would throw
                   // ArgumentException. The string beside each control is the name it is built
                   // under.
                   assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {Mix,                    "Mix"},
                {DelayTime,              "DelayTime"},
                {DelayTimeOffset,        "DelayTimeOffset"},
                {Feedback,               "Feedback"},
                {Width,                  "Width"},
                {LRFlip,                 "LRFlip"},
                {Tempo,                  "Tempo"},
                {BPM,                    "BPM"},
                {NoteValue,              "NoteValue"},
                {TempoLink,              "TempoLink"}
            });
        }
        
        #endregion
    }
}

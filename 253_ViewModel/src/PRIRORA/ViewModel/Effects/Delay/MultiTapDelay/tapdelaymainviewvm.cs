/*
 * Holds the same multi-tap delay controls as a main-view container of fourteen child view models,
 * created in the constructor and exposed as read-only properties. Unlike the small-screen layout,
 * the six numeric parameters here are selectable controls. Every child, numeric or not, is bound
 * through a single dictionary passed to the assigner scope. No flag controls how units are shown.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Delay.MultiTapDelay
{
    public class TapDelayMainViewVm : ContainerViewModel, ILoadsInAssignerScope
    {
        public TapDelayMainViewVm()
        {
            // All fourteen children are created and registered here, so LoadInScope can rely on
            // every property being set.
            AddChildren
            (
                (BPM = new BPMViewModel()),
                (DelayTimeTempo = new TempoButtonViewModel()),
                (NoteValue = new EnumValueAssignerControlViewModel()),
                (Gain = new SelectableRealAssignerControlData()),
                (Delay = new SelectableRealAssignerControlData()),
                (Feedback = new SelectableRealAssignerControlData()),
                (FilterFrequency = new SelectableRealAssignerControlData()),
                (ModRate = new SelectableRealAssignerControlData()),
                (ModDepth = new SelectableRealAssignerControlData()),
                (FilterTypeOff = new LedSwitchAssignerControlViewModel()),
                (FilterTypeLowPass = new LedSwitchAssignerControlViewModel()),
                (FilterTypeHighPass = new LedSwitchAssignerControlViewModel()),
                (FilterTypeBandPass = new LedSwitchAssignerControlViewModel()),
                (TempoLink = new LedSwitchAssignerControlViewModel())
            );
        }

        /// <summary>
        /// Assigned only by the constructor; rebinding to another scope reuses these instances.
        /// </summary>
        public BPMViewModel BPM { get; private set; }
        public TempoButtonViewModel DelayTimeTempo { get; private set; }
        public EnumValueAssignerControlViewModel NoteValue { get; private set; }
        public LedSwitchAssignerControlViewModel TempoLink { get; private set; }
        public SelectableRealAssignerControlData Gain { get; private set; }
        public SelectableRealAssignerControlData Delay { get; private set; }
        public SelectableRealAssignerControlData Feedback { get; private set; }
        public SelectableRealAssignerControlData FilterFrequency { get; private set; }
        public SelectableRealAssignerControlData ModRate { get; private set; }
        public SelectableRealAssignerControlData ModDepth { get; private set; }
        public LedSwitchAssignerControlViewModel FilterTypeOff { get; private set; }
        public LedSwitchAssignerControlViewModel FilterTypeLowPass { get; private set; }
        public LedSwitchAssignerControlViewModel FilterTypeHighPass { get; private set; }
        public LedSwitchAssignerControlViewModel FilterTypeBandPass { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // All fourteen controls go into one call, each mapped to the scope name it binds to.
            // TempoLink alone maps to a dotted name, "TempoLink.PressHoldButton", rather than its
            // plain property name. Each key is a separate instance, so no duplicate key can arise.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {BPM, "BPM"}, 
                {DelayTimeTempo, "DelayTimeTempo"},
                {NoteValue, "NoteValue"},
                {Gain, "Gain"},
                {Delay, "Delay"},
                {Feedback, "Feedback"},
                {FilterFrequency, "FilterFrequency"},
                {ModRate, "ModRate"},
                {ModDepth, "ModDepth"},
                {FilterTypeOff, "FilterTypeOff"},
                {FilterTypeLowPass, "FilterTypeLowPass"},
                {FilterTypeHighPass, "FilterTypeHighPass"},
                {FilterTypeBandPass, "FilterTypeBandPass"}, 
                {TempoLink, "TempoLink.PressHoldButton"}
            });
        }
    }
}

/*
 * Defines the view model for a guitar chorus effect. The constructor creates seven real-valued
 * controls and one LED switch and registers them as children. LoadInScope then passes them, with
 * their names, to the caller's assigner scope, and EffectType always reports ChorusGuitar.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Effects.Modulation
{
    public class ChorusGuitarViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public ChorusGuitarViewModel()
        {
            // The switch is a different control type from the seven real-valued ones. All eight
            // still go through the same AddChildren call, with their properties assigned before it
            // runs.
            AddChildren(
                Mix = new SelectableRealAssignerControlData(),
                ModRate = new SelectableRealAssignerControlData(),
                ModDepth = new SelectableRealAssignerControlData(),
                Width = new SelectableRealAssignerControlData(),
                ToneLow = new SelectableRealAssignerControlData(),
                ToneMid = new SelectableRealAssignerControlData(),
                ToneHigh = new SelectableRealAssignerControlData(),
                BassMode = new LedSwitchAssignerControlViewModel());
        }

        public EffectsRackType EffectType
        {
            get
            {
                return EffectsRackType.ChorusGuitar;
            }
        }

        public SelectableRealAssignerControlData Mix { get; private set; }

        public SelectableRealAssignerControlData ModRate { get; private set; }

        public SelectableRealAssignerControlData ModDepth { get; private set; }

        public SelectableRealAssignerControlData Width { get; private set; }

        public SelectableRealAssignerControlData ToneLow { get; private set; }

        public SelectableRealAssignerControlData ToneMid { get; private set; }

        public SelectableRealAssignerControlData ToneHigh { get; private set; }

        public LedSwitchAssignerControlViewModel BassMode { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // BassMode is registered as "BassModeButton" rather than under its property name, so
            // anything matching on the scope's names must use that string. The other seven names
            // match their properties, and a control listed twice would throw in the initializer.
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                    { Mix, "Mix" },
                    { ModRate, "ModRate" },
                    { ModDepth, "ModDepth" },
                    { Width, "Width" },
                    { ToneLow, "ToneLow" },
                    { ToneMid, "ToneMid" },
                    { ToneHigh, "ToneHigh" },
                    { BassMode, "BassModeButton" },
                });
        }
    }
}

/*
 * Builds a hall reverb editor as a container of assigner controls. The constructor creates
 * thirteen real-valued controls and six LED switches, and hands all nineteen to AddChildren. The
 * six switches are the early-reflection page toggle and five early-reflection type choices.
 * LoadInScope later pairs each of those same instances with a string key and passes the map to the
 * scope's BuildAssignerControls. The constructor fills every property, so LoadInScope never meets
 * a null key. Unlike the plate view model, the rack type comes from the caller.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.Effects.ViewModels.Reverb
{
    public class ReverbHallViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public ReverbHallViewModel(EffectsRackType effectsRackType)
        {
            // The rack type is kept exactly as supplied. Only this constructor assigns it, because
            // the setter is private.
            EffectType = effectsRackType;
            // Each property is assigned inside the argument list. Every property therefore already
            // points at its instance when AddChildren runs, and LoadInScope later uses those same
            // instances as dictionary keys.
            AddChildren(
                ShowErPage = new LedSwitchAssignerControlViewModel(),
                Mix = new SelectableRealAssignerControlData(),
                PreDelay = new SelectableRealAssignerControlData(),
                ErVerbMix = new SelectableRealAssignerControlData(),
                VerbSize = new SelectableRealAssignerControlData(),
                VerbDecay = new SelectableRealAssignerControlData(),
                VerbDampLo = new SelectableRealAssignerControlData(),
                VerbDampHi = new SelectableRealAssignerControlData(),
                ErSize = new SelectableRealAssignerControlData(),
                ErDensity = new SelectableRealAssignerControlData(),
                ErLength = new SelectableRealAssignerControlData(),
                ErCurve = new SelectableRealAssignerControlData(),
                ErDampLo = new SelectableRealAssignerControlData(),
                ErDampHi = new SelectableRealAssignerControlData(),
                ErTypeAmbient = new LedSwitchAssignerControlViewModel(),
                ErTypeTight = new LedSwitchAssignerControlViewModel(),
                ErTypeCathedral = new LedSwitchAssignerControlViewModel(),
                ErTypeStadium = new LedSwitchAssignerControlViewModel(),
                ErTypeRecordingRoom = new LedSwitchAssignerControlViewModel()
                );
        }

        /// <summary>
        /// Set once in the constructor and never changed afterwards by this class.
        /// </summary>
        public EffectsRackType EffectType { get; private set; }

        public LedSwitchAssignerControlViewModel ShowErPage { get; private set; }
        public SelectableRealAssignerControlData Mix { get; private set; }
        public SelectableRealAssignerControlData PreDelay { get; private set; }
        public SelectableRealAssignerControlData ErVerbMix { get; private set; }
        public SelectableRealAssignerControlData VerbSize { get; private set; }
        public SelectableRealAssignerControlData VerbDecay { get; private set; }
        public SelectableRealAssignerControlData VerbDampLo { get; private set; }
        public SelectableRealAssignerControlData VerbDampHi { get; private set; }
        public SelectableRealAssignerControlData ErSize { get; private set; }
        public SelectableRealAssignerControlData ErDensity { get; private set; }
        public SelectableRealAssignerControlData ErLength { get; private set; }
        public SelectableRealAssignerControlData ErCurve { get; private set; }
        public SelectableRealAssignerControlData ErDampLo { get; private set; }
        public SelectableRealAssignerControlData ErDampHi { get; private set; }
        public LedSwitchAssignerControlViewModel ErTypeAmbient { get; private set; }
        public LedSwitchAssignerControlViewModel ErTypeTight { get; private set; }
        public LedSwitchAssignerControlViewModel ErTypeCathedral { get; private set; }
        public LedSwitchAssignerControlViewModel ErTypeStadium { get; private set; }
        public LedSwitchAssignerControlViewModel ErTypeRecordingRoom { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The dictionary is keyed by control instance, so each control may appear only once,
            // and a repeated or null key would throw from the collection initializer. The strings
            // do not always match the property names: VerbDampLo is sent as "VerbDampingLow" and
            // ErDampHi as "ErDampingHigh". Renaming a property leaves its key unchanged, while
            // editing a string changes what the scope receives.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { ShowErPage, "ShowErPage" },
                { Mix, "Mix" },
                { PreDelay, "PreDelay" },
                { ErVerbMix, "ErVerbMix" },
                { VerbSize, "VerbSize" },
                { VerbDecay, "VerbDecay" },
                { VerbDampLo, "VerbDampingLow" },
                { VerbDampHi, "VerbDampingHigh" },
                { ErSize, "ErSize" },
                { ErDensity, "ErDensity" },
                { ErLength, "ErLength" },
                { ErCurve, "ErCurve" },
                { ErDampLo, "ErDampingLow" },
                { ErDampHi, "ErDampingHigh" },
                { ErTypeAmbient, "ErTypeAmbient" },
                { ErTypeTight, "ErTypeTight" },
                { ErTypeCathedral, "ErTypeCathedral" },
                { ErTypeStadium, "ErTypeStadium" },
                { ErTypeRecordingRoom, "ErTypeRecordingRoom" },
            });
        }
    }
}

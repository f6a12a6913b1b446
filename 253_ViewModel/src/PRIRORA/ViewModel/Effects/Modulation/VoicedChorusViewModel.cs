/*
 * Backs a voiced-chorus rack effect whose rack type is chosen by the caller, so one class can
 * serve more than one EffectsRackType value. Four real-valued controls and four LED switch
 * controls are created in the constructor and added to the container as children. LoadInScope then
 * registers all eight with an assigner scope under names that repeat the property names.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Modulation
{
    public class VoicedChorusViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// effectType is stored as given with no check, so any EffectsRackType value is accepted.
        /// </summary>
        public VoicedChorusViewModel(EffectsRackType effectType)
        {
            EffectType = effectType;
            AddChildren(
                       Mix = new SelectableRealAssignerControlData(),
                       ModRate = new SelectableRealAssignerControlData(),
                       ModDepth = new SelectableRealAssignerControlData(),
                       Width = new SelectableRealAssignerControlData(),
                       VoicesEight = new LedSwitchAssignerControlViewModel(),
                       VoicesSix = new LedSwitchAssignerControlViewModel(),
                       VoicesFour = new LedSwitchAssignerControlViewModel(),
                       VoicesTwo = new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// The rack type is set only in the constructor, and the private setter keeps outside code
        /// from changing it later.
        /// </summary>
        public EffectsRackType EffectType { get; private set; }

        public SelectableRealAssignerControlData Mix { get; private set; }

        public SelectableRealAssignerControlData ModRate { get; private set; }

        public SelectableRealAssignerControlData ModDepth { get; private set; }

        public SelectableRealAssignerControlData Width { get; private set; }

        public LedSwitchAssignerControlViewModel VoicesEight { get; private set; }

        public LedSwitchAssignerControlViewModel VoicesSix { get; private set; }

        public LedSwitchAssignerControlViewModel VoicesFour { get; private set; }

        public LedSwitchAssignerControlViewModel VoicesTwo { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Both kinds of control go into one dictionary keyed by IBuildsAssignerControl, so the
            // LED switch type must also implement that interface for this to compile.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {Mix, "Mix"},
                {ModRate, "ModRate"},
                {ModDepth, "ModDepth"},
                {Width, "Width"},
                {VoicesEight, "VoicesEight"},
                {VoicesSix, "VoicesSix"},
                {VoicesFour, "VoicesFour"},
                {VoicesTwo, "VoicesTwo"}
            });
        }
    }
}

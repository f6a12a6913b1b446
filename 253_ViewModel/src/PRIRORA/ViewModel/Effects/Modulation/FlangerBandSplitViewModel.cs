/*
 * Defines the view model for a band-split flanger effect. The constructor creates four real-valued
 * controls and registers them, and LoadInScope later hands each one, under its own name, to the
 * caller's assigner scope.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Effects.Modulation
{
    public class FlangerBandSplitViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public FlangerBandSplitViewModel()
        {
            AddChildren(
                Mix = new SelectableRealAssignerControlData(),
                ModRate = new SelectableRealAssignerControlData(),
                ModDepth = new SelectableRealAssignerControlData(),
                Feedback = new SelectableRealAssignerControlData());
        }

        public EffectsRackType EffectType
        {
            get
            {
                // The enum member is spelled FlangerBandsplit, with a lower-case s, unlike the
                // class name.
                return EffectsRackType.FlangerBandsplit;
            }
        }

        public SelectableRealAssignerControlData Mix { get; private set; }

        public SelectableRealAssignerControlData ModRate { get; private set; }

        public SelectableRealAssignerControlData ModDepth { get; private set; }

        public SelectableRealAssignerControlData Feedback { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The four name strings equal the property names. Because the initializer calls Add,
            // each control may appear only once.
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                    { Mix, "Mix" },
                    { ModRate, "ModRate" },
                    { ModDepth, "ModDepth" },
                    { Feedback, "Feedback" },
                });
        }
    }
}

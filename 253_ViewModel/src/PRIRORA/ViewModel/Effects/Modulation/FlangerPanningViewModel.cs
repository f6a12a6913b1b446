/*
 * Builds the view model for a flanger-panning rack effect. Six real-valued assignable controls are
 * created once in the constructor, added as children of the container and exposed through
 * properties that only this class can set. LoadInScope registers those same instances with an
 * assigner scope, each paired with a name string.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Modulation
{
    public class FlangerPanningViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public FlangerPanningViewModel()
        {
            AddChildren(
                       Mix = new SelectableRealAssignerControlData(),
                       ModRate = new SelectableRealAssignerControlData(),
                       ModDepth = new SelectableRealAssignerControlData(),
                       Feedback = new SelectableRealAssignerControlData(),
                       PanRate = new SelectableRealAssignerControlData(),
                       PanDepth = new SelectableRealAssignerControlData());
        }

        /// <summary>
        /// The rack type is a constant, so every instance of this class reports FlangerPanning.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.FlangerPanning;

        public SelectableRealAssignerControlData Mix { get; private set; }

        public SelectableRealAssignerControlData ModRate { get; private set; }

        public SelectableRealAssignerControlData ModDepth { get; private set; }

        public SelectableRealAssignerControlData Feedback { get; private set; }

        public SelectableRealAssignerControlData PanRate { get; private set; }

        public SelectableRealAssignerControlData PanDepth { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The keys are the control objects themselves, so passing the same control twice would
            // throw at Add. The names are literals that match the property names, and they must be
            // edited by hand if a property is renamed.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {Mix, "Mix"},
                {ModRate, "ModRate"},
                {ModDepth, "ModDepth"},
                {Feedback, "Feedback"},
                {PanRate, "PanRate"},
                {PanDepth, "PanDepth"}
            });
        }
    }
}

/*
 * Exposes the five real-valued assignable controls of a flanger-envelope rack effect as child view
 * models. It can also register each control with an assigner scope under a text name. The
 * constructor creates the controls and hands them to the container. LoadInScope later passes those
 * same instances, keyed by object, so the scope's controls and the container's children are one
 * set.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Modulation
{
    public class FlangerEnvelopeViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public FlangerEnvelopeViewModel()
        {
            // Each assignment runs as its argument is evaluated, left to right, so every property
            // holds its instance before AddChildren receives them.
            AddChildren(
                       Mix = new SelectableRealAssignerControlData(),
                       ModDepth = new SelectableRealAssignerControlData(),
                       Feedback = new SelectableRealAssignerControlData(),
                       Threshold = new SelectableRealAssignerControlData(),
                       Sensitivity = new SelectableRealAssignerControlData());
        }

        public EffectsRackType EffectType => EffectsRackType.FlangerEnvelope;

        public SelectableRealAssignerControlData Mix { get; private set; }

        public SelectableRealAssignerControlData ModDepth { get; private set; }

        public SelectableRealAssignerControlData Feedback { get; private set; }

        public SelectableRealAssignerControlData Threshold { get; private set; }

        public SelectableRealAssignerControlData Sensitivity { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {Mix, "Mix"},
                {ModDepth, "ModDepth"},
                {Feedback, "Feedback"},
                {Threshold, "Threshold"},
                {Sensitivity, "Sensitivity"}
            });
        }
    }
}

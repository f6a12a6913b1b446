/*
 * Provides the view model for an amp-and-cabinet rack effect with eight real-valued assignable
 * controls, covering gain before and after, tone and drive. The constructor creates every control
 * and adds it to the container as a child. LoadInScope gives the same objects to an assigner
 * scope, each with a name string that matches its property. EffectType always returns AmpCab.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Other
{
    public class AmpCabViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public AmpCabViewModel()
        {
            // The eight properties are assigned inside the argument list, left to right, so all of
            // them are set when AddChildren runs and none stays null after construction.
            AddChildren(
                       PreGain = new SelectableRealAssignerControlData(),
                       Buzz = new SelectableRealAssignerControlData(),
                       Punch = new SelectableRealAssignerControlData(),
                       Crunch = new SelectableRealAssignerControlData(),
                       Drive = new SelectableRealAssignerControlData(),
                       Low = new SelectableRealAssignerControlData(),
                       High = new SelectableRealAssignerControlData(),
                       PostGain = new SelectableRealAssignerControlData());
        }

        public EffectsRackType EffectType => EffectsRackType.AmpCab;

        public SelectableRealAssignerControlData PreGain { get; private set; }

        public SelectableRealAssignerControlData Buzz { get; private set; }

        public SelectableRealAssignerControlData Punch { get; private set; }

        public SelectableRealAssignerControlData Crunch { get; private set; }

        public SelectableRealAssignerControlData Drive { get; private set; }

        public SelectableRealAssignerControlData Low { get; private set; }

        public SelectableRealAssignerControlData High { get; private set; }

        public SelectableRealAssignerControlData PostGain { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The scope receives exactly one entry per control, eight in all. Because the keys are
            // objects, the names do not need to be unique for Add to succeed, but keeping them
            // distinct keeps the controls apart by name.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {PreGain, "PreGain"},
                {Buzz, "Buzz"},
                {Punch, "Punch"},
                {Crunch, "Crunch"},
                {Drive, "Drive"},
                {Low, "Low"},
                {High, "High"},
                {PostGain, "PostGain"}
            });
        }
    }
}

/*
 * Holds the assignable controls of a classic phaser rack effect: six real-valued controls,
 * including Poles and Freq. The constructor creates them and adds them to the container as
 * children. LoadInScope then hands the same objects to an assigner scope, each with a name string
 * equal to its property name.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Modulation
{
    public class PhaserClassicViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public PhaserClassicViewModel()
        {
            // The properties are set inside the argument list before AddChildren runs, so the
            // container and the properties refer to the same six objects.
            AddChildren(
                       Mix = new SelectableRealAssignerControlData(),
                       Poles = new SelectableRealAssignerControlData(),
                       Freq = new SelectableRealAssignerControlData(),
                       Feedback = new SelectableRealAssignerControlData(),
                       ModRate = new SelectableRealAssignerControlData(),
                       ModDepth = new SelectableRealAssignerControlData());
        }

        public EffectsRackType EffectType => EffectsRackType.PhaserClassic;

        public SelectableRealAssignerControlData Mix { get; private set; }

        public SelectableRealAssignerControlData Poles { get; private set; }

        public SelectableRealAssignerControlData Freq { get; private set; }

        public SelectableRealAssignerControlData Feedback { get; private set; }

        public SelectableRealAssignerControlData ModRate { get; private set; }

        public SelectableRealAssignerControlData ModDepth { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // A new dictionary is built on every call, so calling LoadInScope again passes the
            // same controls again rather than new ones.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {Mix, "Mix"},
                {Poles, "Poles"},
                {Freq, "Freq"},
                {Feedback, "Feedback"},
                {ModRate, "ModRate"},
                {ModDepth, "ModDepth"}
            });
        }
    }
}

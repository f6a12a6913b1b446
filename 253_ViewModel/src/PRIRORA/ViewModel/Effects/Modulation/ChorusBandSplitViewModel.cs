/*
 * Defines the view model for a band-split chorus effect with eight real-valued controls: a depth
 * and rate pair for each band, plus two mix controls. The constructor creates and registers them.
 * LoadInScope later hands each one, under its name, to a scope supplied by the caller.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Effects.Modulation
{
    public class ChorusBandSplitViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public ChorusBandSplitViewModel()
        {
            // Each property is assigned inside the argument list, so it is set before AddChildren
            // runs and all eight children exist from construction on. Nothing else writes them,
            // because the setters are private.
            AddChildren(
                Mix = new SelectableRealAssignerControlData(),
                ModDepthLow = new SelectableRealAssignerControlData(),
                ModRateLow = new SelectableRealAssignerControlData(),
                ModDepthMid = new SelectableRealAssignerControlData(),
                ModRateMid = new SelectableRealAssignerControlData(),
                ModDepthHigh = new SelectableRealAssignerControlData(),
                ModRateHigh = new SelectableRealAssignerControlData(),
                BandMix = new SelectableRealAssignerControlData());
        }

        /// <summary>
        /// Returns the same constant on every call, which identifies this view model as the
        /// band-split chorus.
        /// </summary>
        public EffectsRackType EffectType
        {
            get
            {
                return EffectsRackType.ChorusBandSplit;
            }
        }

        public SelectableRealAssignerControlData Mix { get; private set; }

        public SelectableRealAssignerControlData ModDepthLow { get; private set; }

        public SelectableRealAssignerControlData ModRateLow { get; private set; }

        public SelectableRealAssignerControlData ModDepthMid { get; private set; }

        public SelectableRealAssignerControlData ModRateMid { get; private set; }

        public SelectableRealAssignerControlData ModDepthHigh { get; private set; }

        public SelectableRealAssignerControlData ModRateHigh { get; private set; }

        public SelectableRealAssignerControlData BandMix { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each control is registered under a string equal to its property name. The string is
            // separate from the name, though, so renaming a property leaves the name the scope
            // receives unchanged. A duplicate key would make the initializer's Add throw.
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                    { Mix, "Mix" },
                    { ModDepthLow, "ModDepthLow" },
                    { ModRateLow, "ModRateLow" },
                    { ModDepthMid, "ModDepthMid" },
                    { ModRateMid, "ModRateMid" },
                    { ModDepthHigh, "ModDepthHigh" },
                    { ModRateHigh, "ModRateHigh" },
                    { BandMix, "BandMix" },
                });
        }
    }
}

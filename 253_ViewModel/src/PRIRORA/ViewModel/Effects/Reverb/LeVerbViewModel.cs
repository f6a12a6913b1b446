/*
 * Builds the view model for the LeVerb effect. The constructor creates eight real-valued controls
 * as container children, and LoadInScope passes those same instances to an assigner scope, each
 * under a name equal to its property name. LoadInScope depends on the constructor having run,
 * since every dictionary key is one of these properties.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Reverb
{
    public class LeVerbViewModel : ContainerViewModel,
      ILoadsInAssignerScope
    {
        public LeVerbViewModel()
        {
            // Each property is assigned inside the argument list, so all eight are set before
            // AddChildren runs.
            AddChildren(
                Mix = new SelectableRealAssignerControlData(),
                Input = new SelectableRealAssignerControlData(),
                Pre = new SelectableRealAssignerControlData(),
                Room = new SelectableRealAssignerControlData(),
                Reflect = new SelectableRealAssignerControlData(),
                LoCut = new SelectableRealAssignerControlData(),
                HiCut = new SelectableRealAssignerControlData(),
                Output = new SelectableRealAssignerControlData());
        }

        public EffectsRackType EffectType => EffectsRackType.LeVerb;
        public SelectableRealAssignerControlData Mix { get; private set; }
        public SelectableRealAssignerControlData Input { get; private set; }
        public SelectableRealAssignerControlData Pre { get; private set; }
        public SelectableRealAssignerControlData Room { get; private set; }
        public SelectableRealAssignerControlData Reflect { get; private set; }
        public SelectableRealAssignerControlData LoCut { get; private set; }
        public SelectableRealAssignerControlData HiCut { get; private set; }
        public SelectableRealAssignerControlData Output { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Keys must be distinct, non-null instances; listing the same control twice would make
            // the collection initializer throw ArgumentException. The trailing comma after the
            // last entry is valid initializer syntax.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {Mix, "Mix"},
                {Input, "Input"},
                {Pre, "Pre"},
                {Room, "Room"},
                {Reflect, "Reflect"},
                {LoCut, "LoCut"},
                {HiCut, "HiCut"},
                {Output, "Output"},
            });
        }
    }
}

using System.Linq;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    using static ConsoleConfigurationUtils;

    /// <summary>
    /// A DSP path pool as the audio server counts it: the most paths with DSP, the paths engaged,
    /// the most paths in use and the paths in use, each an int control built in the console
    /// configuration's scope under the pool's prefix ("PoolControls.pool" of
    /// ConsoleConfiguration.cfg) and "DspMaxPaths", "DspNumPaths", "InUseMaxPaths", "InUseNumPaths",
    /// the names 109's console configuration groups give them. Written from its callers
    /// (PathPoolViewModel, PathPoolBaseViewModel, ConsoleConfigBackingData).
    /// </summary>
    public class BackingDataPathPoolViewModel : UIFramework.ViewModel, ILoadsInAssignerScope
    {
        public BackingDataPathPoolViewModel(PathPoolName name, PathTypeName[] belongingPathTypesByName)
        {
            Name = name;
            BelongingPathTypesByName = belongingPathTypesByName;
            AddChildren(MaxAvailableDspPaths = new IntAssignerControlViewModel(0),
                NumOfEngagedDspPaths = new IntAssignerControlViewModel(0),
                MaxAvailableInUsePaths = new IntAssignerControlViewModel(0),
                NumOfEngagedInUsePaths = new IntAssignerControlViewModel(0));
        }

        public PathPoolName Name { get; private set; }

        public PathTypeName[] BelongingPathTypesByName { get; private set; }

        public IntAssignerControlViewModel MaxAvailableDspPaths { get; private set; }

        public IntAssignerControlViewModel NumOfEngagedDspPaths { get; private set; }

        public IntAssignerControlViewModel MaxAvailableInUsePaths { get; private set; }

        public IntAssignerControlViewModel NumOfEngagedInUsePaths { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            string prefix = SettingValues("PoolControls." + Name).Single();
            MaxAvailableDspPaths.BuildAssignerControl(assignerScope, prefix + "DspMaxPaths");
            NumOfEngagedDspPaths.BuildAssignerControl(assignerScope, prefix + "DspNumPaths");
            MaxAvailableInUsePaths.BuildAssignerControl(assignerScope, prefix + "InUseMaxPaths");
            NumOfEngagedInUsePaths.BuildAssignerControl(assignerScope, prefix + "InUseNumPaths");
        }
    }
}

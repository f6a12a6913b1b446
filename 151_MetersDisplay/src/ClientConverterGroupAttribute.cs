/*
 * Provides the view model behind a meters display: twelve per-channel meter view models numbered 1
 * to 12, plus one master view model numbered 0, all added as children. Load binds each channel
 * child inside an Audio-regularity scope and the master inside an Assignment-regularity scope.
 * MakeInitialAssignments then links the matching control groups to their function groups.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    public class ClientConverterGroupAttribute : ContainerViewModel, IMakesInitialAssignments
    {
        // Objects
        readonly ReadOnlyObservableCollection<QueueSiteGroupAttribute> meterDisplays;
        readonly QueueSiteGroupAttribute masterMeterDisplay;

        // Functions
        public ClientConverterGroupAttribute()
        {
            // Enumerable.Range(1, 12) yields the twelve values 1 through 12, so there is no
            // channel 0 here; these pass false where the master passes true.
            AddChildren(meterDisplays = Enumerable.Range(1, 12).Select(channel => new QueueSiteGroupAttribute(channel, false)).BuildReadOnlyObservableCollection());

            AddChildren(new ViewModel[] { masterMeterDisplay = new QueueSiteGroupAttribute(0, true) });
        }

        public ReadOnlyObservableCollection<QueueSiteGroupAttribute> MeterDisplays
        {
            get
            {
                return meterDisplays;
            }
        }

        public QueueSiteGroupAttribute MasterMeterDisplay
        {
            get
            {
                return masterMeterDisplay;
            }
        }

        public override void Load()
        {
            base.Load();

            // Assign meter displays to channels
            using (var channelScope = new AssignerScope { NamePrefix = "MetersDisplay.", Regularity = AssignerRegularity.Audio })
            {
                // The scope's name prefix matches the prefix of the control names
                // MetersDisplayGroupBuilder adds to each channel control group.
                MeterDisplays.ForEach(meterDisplay => meterDisplay.LoadInScope(channelScope));
            }

            // Assign master meter display to assignment
            using (var scope = new AssignerScope())
            {
                scope.NamePrefix = "MasterMeterDisplay.";
                // The master uses Assignment regularity, as its control and function groups in the
                // builder do, rather than the per-channel Audio regularity.
                scope.Regularity = AssignerRegularity.Assignment;
                MasterMeterDisplay.LoadInScope(scope);
            }
        }

        public void MakeInitialAssignments()
        {
            // The bank spans channels 1 to 12 at Audio regularity, the same range the builder
            // creates control groups for, and is given the blank function group id the builder
            // registers.
            new GuiBankGroupAssigner("MetersDisplayControls", AssignerRegularity.Audio, 1, 12, "MetersDisplayFunctions", 1, new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.This, 0, 0));

            var controls = new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.Assignment, 0, 0);
            var functions = new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.Assignment, 0, 0);
            Singleton<GroupManager>.Instance.Assign(controls, functions);
        }
    }
}

/*
 * Makes the local path selector follow the preset path chosen by the master. The constructor binds
 * a send-only control to the LisaSelectedPath function and an event control to the
 * MasterSelectedPath function. Each master change then re-sends the same event args through the
 * send-only control.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared
{
    /// <summary>
    /// Listens for changes to the destination preset which the Master wants selected.
    /// </summary>
    public class LisaMasterSelectedPathListener
    {
        private static readonly FunctionId selectedPathFunctionId =
            new NetworkFunctionId("LisaSelectedPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

        private readonly EventAssignerControl masterSelectedPathControl;
        private readonly SendOnlyAssignerControl pathSelectorControl;

        public LisaMasterSelectedPathListener()
        {
            pathSelectorControl = new SendOnlyAssignerControl(new ControlId("LisaPathSelector", AssignerRegularity.PerConsole, 0, 0));

            masterSelectedPathControl = new EventAssignerControl("LisaMasterSelectedPathListener", AssignerRegularity.PerConsole, 0, 0);
            masterSelectedPathControl.DisplayChanged += OnMasterSelectedPathChanged;
            AssignerLib.Assigner.TheAssigner.AssignById(masterSelectedPathControl, new FunctionId("MasterSelectedPath", AssignerRegularity.PerConsole, 0, 0));
            AssignerLib.Assigner.TheAssigner.AssignById(pathSelectorControl, selectedPathFunctionId);
        }

        private void OnMasterSelectedPathChanged(object sender, ValueEventArgs args)
        {
            // Only regularity-regular values are forwarded; args of any other type are dropped
            // without a trace.
            if (args is RegularityRegularValueEventArgs)
            {
                pathSelectorControl.Send(args);
            }
        }
    }
}

/*
 * Builds the global rehearse mode groups for the console. It adds eight display controls and eight
 * matching recorder-slot functions located on the audio server. BuildHelperFunctions adds one
 * pass-through function that maps the console's rehearse switch id onto a press-and-hold id on the
 * audio server. The controls and functions line up by position, from Group1 with slot 1 through
 * Group8 with slot 8.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    // GlobalRehearseMode
    internal class RehearseModeGroups : GroupBuilder
    {
        public RehearseModeGroups()
        {
        }

        protected override void BuildControlGroups( )
        {
            BuildRehearseModeControlGroups();
        }

        protected override void BuildFunctionGroups( )
        {
            BuildRehearseModeFunctionGroups( );
        }

        protected override void BuildHelperFunctions( )
        {
            CreateCompatibilityFunction();
        }

        private void BuildRehearseModeControlGroups( )
        {
            // add control group and controls
            ControlGroup rehearseModeControls = new ControlGroup("GlobalRehearseModeControls", AssignerRegularity.PerConsole, 0, 0);
            // AddControl returns the group, which is what lets the eight calls chain.
            rehearseModeControls
                .AddControl("Group1RehearseModeDisplay")
                .AddControl("Group2RehearseModeDisplay")
                .AddControl("Group3RehearseModeDisplay")
                .AddControl("Group4RehearseModeDisplay")
                .AddControl("Group5RehearseModeDisplay")
                .AddControl("Group6RehearseModeDisplay")
                .AddControl("Group7RehearseModeDisplay")
                .AddControl("Group8RehearseModeDisplay");
        }

        private void BuildRehearseModeFunctionGroups( )
        {
            // fill in function group
            FunctionGroup rehearseModeFunctions = new FunctionGroup("GlobalRehearseModeFunctions", AssignerRegularity.PerConsole, 0, 0);
            // The same function name repeats eight times. The fourth argument, 1 through 8, tells
            // the entries apart, and each entry is placed at the audio server location.
            rehearseModeFunctions
                .AddFunction("RecorderSlotRehearseEngaged", AssignerRegularity.PerConsole, 0, 1, AssignerFunctionLocation.AudioServer)
                .AddFunction("RecorderSlotRehearseEngaged", AssignerRegularity.PerConsole, 0, 2, AssignerFunctionLocation.AudioServer)
                .AddFunction("RecorderSlotRehearseEngaged", AssignerRegularity.PerConsole, 0, 3, AssignerFunctionLocation.AudioServer)
                .AddFunction("RecorderSlotRehearseEngaged", AssignerRegularity.PerConsole, 0, 4, AssignerFunctionLocation.AudioServer)
                .AddFunction("RecorderSlotRehearseEngaged", AssignerRegularity.PerConsole, 0, 5, AssignerFunctionLocation.AudioServer)
                .AddFunction("RecorderSlotRehearseEngaged", AssignerRegularity.PerConsole, 0, 6, AssignerFunctionLocation.AudioServer)
                .AddFunction("RecorderSlotRehearseEngaged", AssignerRegularity.PerConsole, 0, 7, AssignerFunctionLocation.AudioServer)
                .AddFunction("RecorderSlotRehearseEngaged", AssignerRegularity.PerConsole, 0, 8, AssignerFunctionLocation.AudioServer);
        }

        private void CreateCompatibilityFunction()
        {
            // The input id carries no location, while the target is a network id placed at the
            // audio server. So the switch name used on the console maps onto a function on the
            // server.
            FunctionId switchInput = new FunctionId("GlobalRehearseModeSwitch", AssignerRegularity.PerConsole);
            FunctionId switchTarget = new NetworkFunctionId("PressHold.GlobalRehearseMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            // StraightThroughFunction joins the input id to the target id; nothing here keeps a
            // reference to the result.
            new StraightThroughFunction(switchInput, switchTarget);
        }
    }
}

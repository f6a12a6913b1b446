/*
 * Builds the assigner layout for the solo meters of one monitor section, with one control group
 * for front-panel controls and one function group for the audio-server functions. The two
 * protected overrides each hand off to one private builder. Both builders cover solo buses A and B
 * side by side, and each nests one subgroup of three output selectors per bus. Entries are added
 * in a fixed sequence, so moving an AddControl or AddFunction call changes their order inside the
 * group.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal class SoloMetersGroups : GroupBuilder
    {
        public SoloMetersGroups()
        {
        }

        protected override void BuildControlGroups()
        {
            BuildSoloMetersControlGroups();
        }

        protected override void BuildFunctionGroups()
        {
            BuildSoloMetersFunctionGroups();
        }

        private void BuildSoloMetersControlGroups()
        {
            // The group uses the per-monitor-section regularity with regular 1. Every control
            // below is added to this one group, with the A entry written just before its B
            // counterpart.
            ControlGroup soloMeters = new ControlGroup("SoloMeters", AssignerRegularity.PerMonitorSection, 1, 0);

            soloMeters.AddControl("SoloA.Encoder.Position");
            soloMeters.AddControl("SoloB.Encoder.Position");
            soloMeters.AddControl("SoloA.Encoder.SetTo0dB");
            soloMeters.AddControl("SoloB.Encoder.SetTo0dB");
            soloMeters.AddControl("SoloA.Encoder.Switch");
            soloMeters.AddControl("SoloB.Encoder.Switch");
            soloMeters.AddControl("SoloA.ClearSwitch");
            soloMeters.AddControl("SoloB.ClearSwitch");

            ControlGroup outputChannelSelectorsA = new ControlGroup("OutputChannelSelectorsBusA", AssignerRegularity.PerMonitorSection, 1, 0);
            ControlGroup outputChannelSelectorsB = new ControlGroup("OutputChannelSelectorsBusB", AssignerRegularity.PerMonitorSection, 1, 0);
            // The loop runs for i = 1, 2 and 3, so each bus gets exactly three selector entries.
            for (int i = 1; i <= 3; i++)
            {
                // Only the fourth argument changes between entries, the index i, while the two
                // middle arguments are always null.
                outputChannelSelectorsA.AddControl("SoloA.OutputSelector", null, null, i);
                outputChannelSelectorsB.AddControl("SoloB.OutputSelector", null, null, i);
            }

            // The selector subgroups are nested after the encoder and clear controls and before
            // the level and mute controls, which keeps them in the middle of the group's sequence.
            soloMeters.AddControlGroup(outputChannelSelectorsA);
            soloMeters.AddControlGroup(outputChannelSelectorsB);

            soloMeters.AddControl("SoloMeters.SoloALevel");
            soloMeters.AddControl("SoloMeters.SoloBLevel");
            soloMeters.AddControl("SoloMeters.SoloAMute");
            soloMeters.AddControl("SoloMeters.SoloBMute");
        }

        private void BuildSoloMetersFunctionGroups()
        {
            // Each function in this group is added twice. The third argument is 1 in the first
            // call of each pair and 2 in the second, and all of them are located on the audio
            // server.
            FunctionGroup soloMeters = new FunctionGroup("SoloMetersFunctions", AssignerRegularity.PerMonitorSection, 1, 0);

            soloMeters.AddFunction("SoloGain", AssignerRegularity.PerSoloBus, 1, 0, AssignerFunctionLocation.AudioServer);
            soloMeters.AddFunction("SoloGain", AssignerRegularity.PerSoloBus, 2, 0, AssignerFunctionLocation.AudioServer);

            soloMeters.AddFunction("SoloGain0dB", AssignerRegularity.PerSoloBus, 1, 0, AssignerFunctionLocation.AudioServer);
            soloMeters.AddFunction("SoloGain0dB", AssignerRegularity.PerSoloBus, 2, 0, AssignerFunctionLocation.AudioServer);

            soloMeters.AddFunction("SoloMute", AssignerRegularity.PerSoloBus, 1, 0, AssignerFunctionLocation.AudioServer);
            soloMeters.AddFunction("SoloMute", AssignerRegularity.PerSoloBus, 2, 0, AssignerFunctionLocation.AudioServer);

            soloMeters.AddFunction("SoloSIPClear", AssignerRegularity.PerSoloBus, 1, 0, AssignerFunctionLocation.AudioServer);
            soloMeters.AddFunction("SoloSIPClear", AssignerRegularity.PerSoloBus, 2, 0, AssignerFunctionLocation.AudioServer);

            // Unlike the control subgroups, which use the monitor section with regular 1, these
            // subgroups use the solo bus regularity with the bus number.
            FunctionGroup outputChannelSelectorsBusAFunctions = new FunctionGroup("OutputChannelSelectorsBusAFunctions", AssignerRegularity.PerSoloBus, 1, 0);
            // Bus B's subgroup uses regular 2, which matches the bus number passed for B's
            // functions inside it.
            FunctionGroup outputChannelSelectorsBusBFunctions = new FunctionGroup("OutputChannelSelectorsBusBFunctions", AssignerRegularity.PerSoloBus, 2, 0);
            for (int i = 1; i <= 3; i++)
            {
                // The index i (1 to 3) is passed as the fourth argument, which lines up each
                // selector function with the control added under the same index.
                outputChannelSelectorsBusAFunctions.AddFunction("OutputSelect", AssignerRegularity.PerSoloBus, 1, i, AssignerFunctionLocation.AudioServer);
                outputChannelSelectorsBusBFunctions.AddFunction("OutputSelect", AssignerRegularity.PerSoloBus, 2, i, AssignerFunctionLocation.AudioServer);
            }

            // Both subgroups are passed with a null second argument.
            soloMeters.AddFunctionGroup(outputChannelSelectorsBusAFunctions, null);
            soloMeters.AddFunctionGroup(outputChannelSelectorsBusBFunctions, null);

            soloMeters.AddFunction("SoloGain", AssignerRegularity.PerSoloBus, 1, 0, AssignerFunctionLocation.AudioServer);
            soloMeters.AddFunction("SoloGain", AssignerRegularity.PerSoloBus, 2, 0, AssignerFunctionLocation.AudioServer);

            soloMeters.AddFunction("SoloMute", AssignerRegularity.PerSoloBus, 1, 0, AssignerFunctionLocation.AudioServer);
            soloMeters.AddFunction("SoloMute", AssignerRegularity.PerSoloBus, 2, 0, AssignerFunctionLocation.AudioServer);
        }
    }
}

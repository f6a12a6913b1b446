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
            // Controls alternate A then B for each kind.
            ControlGroup soloMeters = new ControlGroup("SoloMeters", AssignerRegularity.Main, 1, 0);

            soloMeters.AddControl("SoloA.Encoder.Position");
            soloMeters.AddControl("SoloB.Encoder.Position");
            soloMeters.AddControl("SoloA.Encoder.SetTo0dB");
            soloMeters.AddControl("SoloB.Encoder.SetTo0dB");
            soloMeters.AddControl("SoloA.Encoder.Switch");
            soloMeters.AddControl("SoloB.Encoder.Switch");
            soloMeters.AddControl("SoloA.ClearSwitch");
            soloMeters.AddControl("SoloB.ClearSwitch");

            ControlGroup outputChannelSelectorsA = new ControlGroup("OutputChannelSelectorsBusA", AssignerRegularity.Main, 1, 0);
            ControlGroup outputChannelSelectorsB = new ControlGroup("OutputChannelSelectorsBusB", AssignerRegularity.Main, 1, 0);
            // Each bus gets three selectors sharing one control name, told apart only by index 1,
            // 2 and 3.
            for (int i = 1; i <= 3; i++)
            {
                outputChannelSelectorsA.AddControl("SoloA.OutputSelector", null, null, i);
                outputChannelSelectorsB.AddControl("SoloB.OutputSelector", null, null, i);
            }

            // Nesting the selector groups here keeps them between the clear switches and the level
            // controls, matching the function order.
            soloMeters.AddControlGroup(outputChannelSelectorsA);
            soloMeters.AddControlGroup(outputChannelSelectorsB);

            soloMeters.AddControl("SoloMeters.SoloALevel");
            soloMeters.AddControl("SoloMeters.SoloBLevel");
            soloMeters.AddControl("SoloMeters.SoloAMute");
            soloMeters.AddControl("SoloMeters.SoloBMute");
        }

        private void BuildSoloMetersFunctionGroups()
        {
            FunctionGroup soloMeters = new FunctionGroup("SoloMetersFunctions", AssignerRegularity.Main, 1, 0);

            // Functions follow the same order as the controls in BuildSoloMetersControlGroups, so
            // each control pairs with the function at the same position. Bus A is number 1 and bus
            // B is number 2 throughout.
            soloMeters.AddFunction("SoloGain", AssignerRegularity.Solo, 1, 0, AssignerFunctionLocation.Target);
            soloMeters.AddFunction("SoloGain", AssignerRegularity.Solo, 2, 0, AssignerFunctionLocation.Target);

            soloMeters.AddFunction("SoloGain0dB", AssignerRegularity.Solo, 1, 0, AssignerFunctionLocation.Target);
            soloMeters.AddFunction("SoloGain0dB", AssignerRegularity.Solo, 2, 0, AssignerFunctionLocation.Target);

            // The encoder Switch controls sit in this position, so they pair with mute.
            soloMeters.AddFunction("SoloMute", AssignerRegularity.Solo, 1, 0, AssignerFunctionLocation.Target);
            soloMeters.AddFunction("SoloMute", AssignerRegularity.Solo, 2, 0, AssignerFunctionLocation.Target);

            // Clear uses the Source location, unlike every other function here, which uses Target.
            soloMeters.AddFunction("SoloSIPClear", AssignerRegularity.Solo, 1, 0, AssignerFunctionLocation.Source);
            soloMeters.AddFunction("SoloSIPClear", AssignerRegularity.Solo, 2, 0, AssignerFunctionLocation.Source);

            // Unlike the control subgroups, which use Main with index 1, these subgroups use the
            // Solo regularity with the bus number.
            FunctionGroup outputChannelSelectorsBusAFunctions = new FunctionGroup("OutputChannelSelectorsBusAFunctions", AssignerRegularity.Solo, 1, 0);
            FunctionGroup outputChannelSelectorsBusBFunctions = new FunctionGroup("OutputChannelSelectorsBusBFunctions", AssignerRegularity.Solo, 2, 0);
            // Indices 1 to 3 must match the three selector controls per bus, so changing one loop
            // means changing the other.
            for (int i = 1; i <= 3; i++)
            {
                outputChannelSelectorsBusAFunctions.AddFunction("OutputSelect", AssignerRegularity.Solo, 1, i, AssignerFunctionLocation.Target);
                outputChannelSelectorsBusBFunctions.AddFunction("OutputSelect", AssignerRegularity.Solo, 2, i, AssignerFunctionLocation.Target);
            }

            soloMeters.AddFunctionGroup(outputChannelSelectorsBusAFunctions, null);
            soloMeters.AddFunctionGroup(outputChannelSelectorsBusBFunctions, null);

            // These second gain and mute entries line up with the SoloALevel/SoloBLevel and
            // SoloAMute/SoloBMute controls added after the selectors.
            soloMeters.AddFunction("SoloGain", AssignerRegularity.Solo, 1, 0, AssignerFunctionLocation.Target);
            soloMeters.AddFunction("SoloGain", AssignerRegularity.Solo, 2, 0, AssignerFunctionLocation.Target);

            soloMeters.AddFunction("SoloMute", AssignerRegularity.Solo, 1, 0, AssignerFunctionLocation.Target);
            soloMeters.AddFunction("SoloMute", AssignerRegularity.Solo, 2, 0, AssignerFunctionLocation.Target);
        }
    }
}

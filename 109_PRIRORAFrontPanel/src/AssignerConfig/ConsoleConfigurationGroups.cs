/*
 * Declares the console-wide configuration entries of the assigner: one control group and one
 * function group, each filled with string-named entries for DSP and in-use path limits and counts.
 * The two build hooks of the base GroupBuilder are overridden here, and each forwards to a private
 * builder, so control and function registration are built independently of each other. Both
 * builders read the same static ten-entry regularity table and test the same OSC support flag, so
 * the per-path-type entries and the OSC entries line up across the two groups.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal class ConsoleConfigurationGroups : AssignerGroups.GroupBuilder
    {
        public ConsoleConfigurationGroups() : base() { }

        /// <summary>
        /// Path types that get a pair of per-path slave limits in both groups. Adding or removing
        /// an entry here changes both groups at once, two names each, so the ten entries shown
        /// produce 20 controls and 20 functions.
        /// </summary>
        private static readonly AssignerRegularity[] s_standardConfigurablePathRegularities =
        {
            AssignerRegularity.PerChan,
            AssignerRegularity.PerDryChan,
            AssignerRegularity.PerAux,
            AssignerRegularity.PerDryAux,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerDryStem,
            AssignerRegularity.PerMaster,
            AssignerRegularity.PerDryMaster,
            AssignerRegularity.PerRack,
            AssignerRegularity.PerMatrix
        };

        protected override void BuildControlGroups()
        {
            BuildConsoleConfigurationControlGroups();
        }

        protected override void BuildFunctionGroups()
        {
            BuildConsoleConfigurationFunctionGroups();
        }

        /// <summary>
        /// Builds one PerConsole control group. With the OSC option off, it ends up with 31 fixed
        /// names, 2 dotted matrix names and 20 loop names, 53 in all. With the option on, it has
        /// 56.
        /// </summary>
        private void BuildConsoleConfigurationControlGroups()
        {
            // Controls and functions are both registered console-wide. Each control is identified
            // only by its string name.
            var group = new AssignerGroups.ControlGroup("ConsoleConfigurationControls", AssignerRegularity.PerConsole, 0, 0);
            // Names for the Total, Full and Dry families come in fours: DspMaxPaths, DspNumPaths,
            // InUseMaxPaths and InUseNumPaths. The function group repeats these twelve names
            // exactly.
            group.AddControl("TotalDspMaxPaths");
            group.AddControl("TotalDspNumPaths");
            group.AddControl("TotalInUseMaxPaths");
            group.AddControl("TotalInUseNumPaths");
            group.AddControl("FullDspMaxPaths");
            group.AddControl("FullDspNumPaths");
            group.AddControl("FullInUseMaxPaths");
            group.AddControl("FullInUseNumPaths");
            group.AddControl("DryDspMaxPaths");
            group.AddControl("DryDspNumPaths");
            group.AddControl("DryInUseMaxPaths");
            group.AddControl("DryInUseNumPaths");
            // Per-path-type totals are named TotalChannel, TotalAux, TotalStem and TotalMaster
            // here. The same positions in the function group use ChanFullPlusDry, AuxFullPlusDry
            // and so on, so a control name cannot be assumed to equal a function name.
            group.AddControl("TotalChannelDspMaxPaths");
            group.AddControl("TotalChannelDspNumPaths");
            group.AddControl("TotalChannelInUseMaxPaths");
            group.AddControl("TotalChannelInUseNumPaths");
            group.AddControl("TotalAuxDspMaxPaths");
            group.AddControl("TotalAuxDspNumPaths");
            group.AddControl("TotalAuxInUseMaxPaths");
            group.AddControl("TotalAuxInUseNumPaths");
            group.AddControl("TotalStemDspMaxPaths");
            group.AddControl("TotalStemDspNumPaths");
            group.AddControl("TotalStemInUseMaxPaths");
            group.AddControl("TotalStemInUseNumPaths");
            group.AddControl("TotalMasterDspMaxPaths");
            group.AddControl("TotalMasterDspNumPaths");
            group.AddControl("TotalMasterInUseMaxPaths");
            group.AddControl("TotalMasterInUseNumPaths");
            // The VCA entries also differ by name from the function side, for example
            // PerVcaMaxDspSlaves here against PerVcaMaxDspPaths there.
            group.AddControl("PerVcaMaxDspSlaves");
            group.AddControl("PerVcaMaxInUseSlaves");
            group.AddControl("VcaNumPaths");

            // The flag is read when the group is built. When it is false, the group contains no
            // OSC control.
            if (Options.Options.SupportsOscControl)
            {
                group.AddControl("PerOscControlPathMaxDspSlaves");
                group.AddControl("PerOscControlPathMaxInUseSlaves");
                group.AddControl("OscNumPaths");
            }

            // These dotted names are different strings from the PerMatrixMaxDspSlaves and
            // PerMatrixMaxInUseSlaves names that the loop below adds, because PerMatrix is in the
            // table, so the group holds both forms.
            group.AddControl("Matrix.MaxDspSlaves");
            group.AddControl("Matrix.MaxInUseSlaves");

            // Each path type adds two controls. For example, PerDryChan yields
            // "PerDryChanMaxDspSlaves" and "PerDryChanMaxInUseSlaves".
            foreach (AssignerRegularity regularity in s_standardConfigurablePathRegularities)
            {
                group.AddControl($"{regularity}MaxDspSlaves");
                group.AddControl($"{regularity}MaxInUseSlaves");
            }
        }

        /// <summary>
        /// Follows the same shape as the control builder, but each entry is added with three null
        /// arguments and AssignerFunctionLocation.AudioServer, so every function in this group is
        /// given the audio server location. The calls come to 31 fixed names, 2 PerMatrix names and
        /// 20 loop names, plus 3 more when OSC control is supported.
        /// </summary>
        private void BuildConsoleConfigurationFunctionGroups()
        {
            var group = new AssignerGroups.FunctionGroup("ConsoleConfigurationFunctions", AssignerRegularity.PerConsole,
                0, 0);
            group.AddFunction("TotalDspMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("TotalDspNumPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("TotalInUseMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("TotalInUseNumPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("FullDspMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("FullDspNumPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("FullInUseMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("FullInUseNumPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("DryDspMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("DryDspNumPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("DryInUseMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("DryInUseNumPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            // The channel, aux, stem and master sets follow the pattern
            // {PathType}FullPlusDry{Dsp|InUse}{Max|Num}Paths, so "Aux" with InUse and Num gives
            // "AuxFullPlusDryInUseNumPaths".
            group.AddFunction("ChanFullPlusDryDspMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("ChanFullPlusDryDspNumPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("ChanFullPlusDryInUseMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("ChanFullPlusDryInUseNumPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("AuxFullPlusDryDspMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("AuxFullPlusDryDspNumPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("AuxFullPlusDryInUseMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("AuxFullPlusDryInUseNumPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("StemFullPlusDryDspMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("StemFullPlusDryDspNumPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("StemFullPlusDryInUseMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("StemFullPlusDryInUseNumPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("MasterFullPlusDryDspMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("MasterFullPlusDryDspNumPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("MasterFullPlusDryInUseMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("MasterFullPlusDryInUseNumPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            // VCA and OSC functions use MaxDspPaths, MaxPaths and NumPer...Paths names rather than
            // the Slaves suffixes that the controls use.
            group.AddFunction("PerVcaMaxDspPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("PerVcaMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction("NumPerVcaPaths", null, null, null, AssignerFunctionLocation.AudioServer);

            // Gated on the same flag as the OSC controls, so the OSC controls and the OSC
            // functions are present or absent together.
            if (Options.Options.SupportsOscControl)
            {
                group.AddFunction("PerOscControlPathMaxDspPaths", null, null, null, AssignerFunctionLocation.AudioServer);
                group.AddFunction("PerOscControlPathMaxPaths", null, null, null, AssignerFunctionLocation.AudioServer);
                group.AddFunction("NumPerOscControlPathPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            }

            // The name comes from the enum's name joined to the suffix with no separator, giving
            // "PerMatrixMaxDspSlaves".
            group.AddFunction(AssignerRegularity.PerMatrix + "MaxDspSlaves", null, null, null, AssignerFunctionLocation.AudioServer);
            group.AddFunction(AssignerRegularity.PerMatrix + "MaxSlaves", null, null, null, AssignerFunctionLocation.AudioServer);

            // Each path type adds two functions. For example, PerDryChan yields
            // "PerDryChanMaxDspSlaves" and "PerDryChanMaxSlaves". The control side uses
            // "MaxInUseSlaves" where this side uses "MaxSlaves".
            foreach (AssignerRegularity regularity in s_standardConfigurablePathRegularities)
            {
                // Enum interpolation uses the member name, so renaming an AssignerRegularity
                // member changes the registered strings here and in the control loop alike.
                group.AddFunction($"{regularity}MaxDspSlaves", null, null, null, AssignerFunctionLocation.AudioServer);
                group.AddFunction($"{regularity}MaxSlaves", null, null, null, AssignerFunctionLocation.AudioServer);
            }
        }
    }
}

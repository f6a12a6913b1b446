using System;
using System.Linq;
using System.Reflection;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.Blacklight.GenericControl.Functions;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.Blacklight.GenericControl
{
    /// <summary>The port mode commands the global Blacklight controller puts on the I/O level.</summary>
    [Collection("Console")]
    public class BlacklightPortModeTests
    {
        private static readonly Assembly Part = typeof(IBlacklightDiagnostic).Assembly;

        private static Type T(string name) => Part.GetType("PRIRORA.Blacklight.GenericControl." + name, true);

        /// <summary>Puts the commands on a level of their own under the root, runs the lines, then takes the level away.</summary>
        private static string RunOnLevel(Action<CmdLevel> addCommands, params string[] lines)
        {
            var interp = Singleton<Interp>.Instance;
            var root = (CmdLevel)typeof(Interp).GetField("myRootLevel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(interp);
            var level = new CmdLevel("BlPortModeTest", "Commands relating to the Configured BlacklightPortMode.");
            root.AddCmd(level);
            try
            {
                addCommands(level);
                return InterpTests.RunLines(i => i.CmdInterpLoop(), lines);
            }
            finally
            {
                root.RemoveCmd(level);
            }
        }

        [Fact]
        public void LiStModes_lists_the_configured_Blacklight_port_modes()
        {
            var output = RunOnLevel(level => Activator.CreateInstance(T("ListBlacklightPortModesCommand"), level), "BlPortModeTest.LiStModes");
            Assert.Contains("BlacklightPortMode enum entries: Concentrator, BlacklightBridge", output);
        }

        [Fact]
        public void LiStModes_of_the_physical_port_lists_its_two_connectors()
        {
            var output = RunOnLevel(level => Activator.CreateInstance(T("ListPhysicalPortModesCommand"), level), "BlPortModeTest.LiStModes");
            Assert.Contains("Valid PhysicalPortMode enum entries: Blacklight, XLight", output);
        }

        [Fact]
        public void Set_names_a_port_index_that_no_controller_has()
        {
            var controllers = Array.CreateInstance(T("BlacklightPortController"), 0);
            var output = RunOnLevel(level => Activator.CreateInstance(T("SetConfiguredBlacklightPortModeCommand"), level, controllers),
                                    "BlPortModeTest.Set 3 Concentrator");
            Assert.Contains("BlacklightPortController at index 3 does not exist.", output);
        }

        [Fact]
        public void FORCEBLacklight_takes_the_highest_Blacklight_port_number()
        {
            var top = AssignerRegularityHelper.Max(AssignerRegularity.PerBlacklightCard);
            var output = RunOnLevel(level => level.AddCmd(((IBlacklightDiagnostic)Activator.CreateInstance(T("ForceBlacklightDeviceCommand"), true)).Cmd),
                                    "BlPortModeTest.FORCEBLacklight " + top + " Twin");
            Assert.DoesNotContain("Invalid Blacklight port number.", output);
        }

        [Fact]
        public void Only_port_two_of_the_listed_models_starts_on_the_XLight_connector()
        {
            Assert.Equal(PhysicalPortMode.XLight, PhysicalPortModeFunction.GetInitValue(2, Model.L100));
            Assert.Equal(PhysicalPortMode.Blacklight, PhysicalPortModeFunction.GetInitValue(1, Model.L100));
            Assert.Equal(PhysicalPortMode.Blacklight, PhysicalPortModeFunction.GetInitValue(2, Model.T500));
        }
    }
}

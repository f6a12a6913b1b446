using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// 013's functions that came in with their enum names mapped: the generate switch
    /// (MenuTree), the clear switch (DeviceService), the integer settings function (AssistantEditor) and the main format position
    /// display (CommandList).
    /// </summary>
    public class AudioServerEnumMappedFunctionsTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly Assembly Server = typeof(ConsoleOscIpAddressAssignerFunction).Assembly;
        private static readonly MethodInfo Input = typeof(AssignerFunction).GetMethod("Input", BindingFlags.NonPublic | BindingFlags.Instance);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class Setting : BoolSettingFunction
        {
            public Setting(string name) : base(BoolValueEventArgs.True)
            {
                SetFunctions(new SwitchGenericAssignerFunction(name, AssignerRegularity.PerConsole, 0, 0, new[] { name }, this),
                             new NoGenericStorage(this),
                             new NoGenericGrouping(this));
            }
        }

        private static void OnFreshAssigner(Action body)
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            try
            {
                body();
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        private static object Make(string name, params object[] args)
        {
            return Activator.CreateInstance(Server.GetType("AudioServer." + name, true), args);
        }

        [Fact]
        public void The_generate_switch_runs_its_on_and_off_actions()
        {
            OnFreshAssigner(() =>
            {
                var ran = new List<string>();
                var function = (AssignerFunction)Make("MenuTree", "TestGenerate", AssignerRegularity.PerConsole, 0, 0,
                    (Action)(() => ran.Add("on")), (Action)(() => ran.Add("off")));

                Input.Invoke(function, new object[] { SwitchValueEventArgs.On });
                Input.Invoke(function, new object[] { SwitchValueEventArgs.Off });
                // A pulse while the LED is off runs the on action.
                Input.Invoke(function, new object[] { SwitchValueEventArgs.Press });

                Assert.Equal(new[] { "on", "off", "on" }, ran);
            });
        }

        [Fact]
        public void The_integer_setting_takes_only_whole_values_from_its_SET_command()
        {
            OnFreshAssigner(() =>
            {
                var level = new CmdLevel("TestENUMINT", "Settings under test.");
                Singleton<Interp>.Instance.AddCmd(level);
                var setting = (RealGenericFunction)Make("AssistantEditor", "TestColour", new[] { "Colour" }, new RealValueEventArgs(1),
                    0.0, 10.0, DisplayAs.DisplayAsEnum, level, GenericFunctionStorageClass.NoStorage);

                InterpTests.RunLines(interp => interp.CmdInterpLoop(), "TestENUMINT.SETTestColour 2.5");
                Assert.Equal(1, setting.CurrentRealValue.RealValue);

                InterpTests.RunLines(interp => interp.CmdInterpLoop(), "TestENUMINT.SETTestColour 4");
                Assert.Equal(4, setting.CurrentRealValue.RealValue);
            });
        }

        [Fact]
        public void The_position_display_shows_a_components_position_and_clears_without_one()
        {
            OnFreshAssigner(() =>
            {
                var function = (AssignerFunction)Make("CommandList", "TestMainFormatXyzPos", AssignerRegularity.PerConsole, 0, 0);
                var show = function.GetType().GetMethod("HideRegistry");

                show.Invoke(function, new object[] { new FormatComponent("L", "L", "Left", FormatComponentType.Xyz, -0.5, 0.25) });
                Assert.Equal(new List<double> { -0.5, 0.25, 0 }, ((DoubleListValueEventArgs)function.LastDisplayedValue).DoubleListValue);

                show.Invoke(function, new object[] { null });
                Assert.Empty(((DoubleListValueEventArgs)function.LastDisplayedValue).DoubleListValue);
            });
        }

        [Fact]
        public void The_clear_switch_turns_every_setting_off_on_a_press()
        {
            OnFreshAssigner(() =>
            {
                var settings = new[] { new Setting("TestClearA"), new Setting("TestClearB") };
                var function = (AssignerFunction)Make("DeviceService", "TestClear", AssignerRegularity.PerConsole, 0, 0, new[] { "Clr" }, (IEnumerable<BoolSettingFunction>)settings);

                Input.Invoke(function, new object[] { SwitchValueEventArgs.Release });
                Assert.True(settings[0].CurrentBoolValue.BoolValue);

                Input.Invoke(function, new object[] { SwitchValueEventArgs.Press });
                Assert.False(settings[0].CurrentBoolValue.BoolValue);
                Assert.False(settings[1].CurrentBoolValue.BoolValue);
            });
        }
    }
}

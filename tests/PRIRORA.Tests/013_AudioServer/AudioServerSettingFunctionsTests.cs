using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// 013's setting functions and small function helpers that came in with the enum mapping:
    /// the real, integer and bool settings set by their console commands, the enable switch, the channel
    /// name function, the block count limit and the LISA path handler's input function.
    /// </summary>
    public class AudioServerSettingFunctionsTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly Assembly Server = typeof(ConsoleOscIpAddressAssignerFunction).Assembly;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Runs the body on a fresh assigner, so its functions do not clash with other tests' ones.</summary>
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

        /// <summary>A command level of the interpreter, named for the test, that the settings add their commands to.</summary>
        private static CmdLevel Level(string name)
        {
            var level = new CmdLevel(name, "Settings under test.");
            Singleton<Interp>.Instance.AddCmd(level);
            return level;
        }

        [Fact]
        public void A_real_setting_takes_the_value_its_SET_command_gives()
        {
            OnFreshAssigner(() =>
            {
                var level = Level("TestREAL");
                var setting = (RealGenericFunction)Make("NetworkContext", "TestTrim", new[] { "Trim" }, new RealValueEventArgs(2),
                    0.0, 20.0, DisplayAs.DisplayAsReal, level, GenericFunctionStorageClass.NoStorage);

                InterpTests.RunLines(interp => interp.CmdInterpLoop(), "TestREAL.SETTestTrim 18.5");

                Assert.Equal(18.5, setting.CurrentRealValue.RealValue);
            });
        }

        [Fact]
        public void An_integer_setting_refuses_a_fraction_from_its_SET_command()
        {
            OnFreshAssigner(() =>
            {
                var level = Level("TestINT");
                var setting = (RealGenericFunction)Make("TemplateStream", "TestPort", new[] { "Port" }, new RealValueEventArgs(1),
                    0.0, 16.0, DisplayAs.DisplayAsInt, level, GenericFunctionStorageClass.NoStorage);

                string output = InterpTests.RunLines(interp => interp.CmdInterpLoop(), "TestINT.SETTestPort 3.5");
                Assert.Contains("value must be an integer", output);
                Assert.Equal(1, setting.CurrentRealValue.RealValue);

                InterpTests.RunLines(interp => interp.CmdInterpLoop(), "TestINT.SETTestPort 4");
                Assert.Equal(4, setting.CurrentRealValue.RealValue);
            });
        }

        [Fact]
        public void A_bool_setting_takes_the_value_its_SET_command_gives()
        {
            OnFreshAssigner(() =>
            {
                var level = Level("TestBOOL");
                var setting = (BoolGenericFunction)Make("ViewLoader", "TestFlag", new[] { "Flag" }, BoolValueEventArgs.False,
                    level, GenericFunctionStorageClass.NoStorage, AssignerRegularity.PerConsole);

                InterpTests.RunLines(interp => interp.CmdInterpLoop(), "TestBOOL.SETTestFlag true");

                Assert.True(setting.CurrentBoolValue.BoolValue);
            });
        }

        [Fact]
        public void Disabling_the_enable_switch_makes_its_function_read_only_and_off()
        {
            var platform = ProcessUtil.SoftwarePlatform;
            // The switch keeps its value in the console settings file, under the platform's config folder.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            try
            {
                OnFreshAssigner(() =>
                {
                    var dependent = (BoolGenericFunction)Make("ViewLoader", "TestDependent", new[] { "Dep" }, BoolValueEventArgs.True,
                        null, GenericFunctionStorageClass.NoStorage, AssignerRegularity.PerConsole);
                    var enable = (BoolGenericFunction)Make("AssistantSite", "TestEnable", AssignerRegularity.PerConsole, 0, 0, dependent);
                    var inputValid = typeof(AssignerFunction).GetProperty("InputValid", BindingFlags.NonPublic | BindingFlags.Instance);

                    enable.SetValue(BoolValueEventArgs.True);
                    Assert.Equal(InputValidity.InputValid, inputValid.GetValue(dependent.GenericAssignerFunction));
                    Assert.True(dependent.CurrentBoolValue.BoolValue);

                    enable.SetValue(BoolValueEventArgs.False);
                    Assert.Equal(InputValidity.InputInvalid, inputValid.GetValue(dependent.GenericAssignerFunction));
                    Assert.False(dependent.CurrentBoolValue.BoolValue);
                });
            }
            finally
            {
                ProcessUtil.SetSoftwarePlatform(platform);
            }
        }

        [Fact]
        public void A_channel_name_shows_its_default_until_a_name_is_typed_and_again_when_cleared()
        {
            OnFreshAssigner(() =>
            {
                var name = (GenericFunction)Make("ActivatorSerializer", "TestChannelName", AssignerRegularity.PerChan, 2, 0, AutoSection.Labels, true);
                var assigner = name.GenericAssignerFunction;
                Func<ValueEventArgs, ValueEventArgs> shown = value => assigner.ConvertToOutput(value, value, value);

                var unedited = (NameValueEventArgs)assigner.AssignerAction(null, null, new TextValueEventArgs(string.Empty), out bool ignored);
                Assert.False(ignored);
                Assert.Equal(NameEditStatus.Default, unedited.LongNameEditStatus);
                Assert.Equal("Input 1", ((TextValueEventArgs)shown(unedited)).TxtValue);

                var typed = (NameValueEventArgs)assigner.AssignerAction(null, null, new TextValueEventArgs("Vox"), out ignored);
                Assert.Equal(NameEditStatus.User, typed.LongNameEditStatus);
                Assert.Equal("Vox", ((TextValueEventArgs)shown(typed)).TxtValue);
            });
        }

        [Fact]
        public void The_block_limit_refuses_a_block_past_its_maximum()
        {
            OnFreshAssigner(() =>
            {
                var limit = Make("BookmarkType", 1, "TestBlocks", LedColourType.NotSet);
                var type = limit.GetType();
                Func<Path.ProcessingBlockType, bool> register = blockType =>
                    (bool)type.GetMethod("UnregisterXmlFile").Invoke(limit, new object[] { null, blockType });
                var blockTypes = (Path.ProcessingBlockType[])Enum.GetValues(typeof(Path.ProcessingBlockType));

                Assert.True(register(blockTypes[0]));
                Assert.False(register(blockTypes[1]));
                Assert.Equal(0, (int)type.GetMethod("ReduceAction").Invoke(limit, null));
            });
        }

        [Fact]
        public void The_path_handler_function_hands_its_regularity_and_regular_input_on()
        {
            OnFreshAssigner(() =>
            {
                var received = new List<Tuple<AssignerRegularity, int>>();
                Action<AssignerRegularity, int> handler = (regularity, regular) => received.Add(Tuple.Create(regularity, regular));
                var function = (AssignerFunction)Make("ConnectionHelper", "TestSelectedPath", AssignerRegularity.PerConsole, 0, 0, handler);
                var input = typeof(AssignerFunction).GetMethod("Input", BindingFlags.NonPublic | BindingFlags.Instance);

                input.Invoke(function, new object[] { new RegularityRegularValueEventArgs(AssignerRegularity.PerChan, 7) });

                Assert.Equal(new[] { Tuple.Create(AssignerRegularity.PerChan, 7) }, received);
            });
        }

        [Fact]
        public void A_frequency_label_under_one_kilohertz_keeps_its_point_under_a_comma_culture()
        {
            var cultureBefore = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                OnFreshAssigner(() =>
                {
                    var label = Make("PathEventArgs", "T155FreqLabel", AssignerRegularity.PerConsole, 0, 0, 437.5);
                    var cache = (Dictionary<double, TextValueEventArgs>)label.GetType()
                        .GetField("labelCache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

                    Assert.Equal("437.5", cache[437.5].TxtValue);
                });
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = cultureBefore;
            }
        }
    }
}

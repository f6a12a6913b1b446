using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.SmallScreen.AssignerConfig.GroupBuilders;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.SmallScreen
{
    /// <summary>
    /// Steps of the small screen's start (SmallScreenApp) that run without WPF: the icon
    /// folder it ships, the layer manager's formatted layers, the user buttons' soft keys and the
    /// control tile's insert switches.
    /// </summary>
    public class SmallScreenStartTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static TheAssigner Assigner()
        {
            lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner();
        }

        private static int s_next;

        private static string Unique(string name) => name + ".201S." + Interlocked.Increment(ref s_next);

        /// <summary>The text a control shows, once it is the expected one or after five seconds.</summary>
        private static string Shown(EventAssignerControl control, Action assign, string expected)
        {
            string last = null;
            control.DisplayChanged += (s, e) => last = e.ToDisplayString();
            assign();
            var watch = Stopwatch.StartNew();
            while (last != expected && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            return last;
        }

        [Fact]
        public void The_shipped_icon_folder_is_read_as_no_categories()
        {
            // The start's first step reads the Ralvodor folder beside the exe (the program's output,
            // which the test project's takes in).
            CategoryNames.Instance.Init(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ralvodor"));

            Assert.Equal(new[] { CategoryNames.WildcardName }, CategoryNames.Instance.UIFilterNames);
            foreach (string cache in new[] { "", "FX", "ModalDialog", "Interop", "ManualRouting" })
                Assert.True(Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", cache)), cache);
        }

        [Fact]
        public void The_layer_managers_osc_control_path_layer_finds_its_path_number_map()
        {
            // The start's layer manager builds a formatted layer of each path type, the OSC control
            // paths' among them, over the path number map viewer the RalneRen step makes: a viewer
            // of its own on a fresh assigner here, the test run's put back after.
            FieldInfo theViewer = typeof(PathNumMapViewer).GetField("s_theViewer", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo theAssigner = typeof(TheAssigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
            Assigner();
            object viewerBefore = theViewer.GetValue(null), assignerBefore = theAssigner.GetValue(null);
            try
            {
                theViewer.SetValue(null, null);
                lock (typeof(TheAssigner))
                {
                    theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                new PathNumMapViewer();

                // No path is shown until the audio server sends its map.
                Assert.Equal(0, new FormattedRegularityLayer(AssignerRegularity.PerOscControlPath).GetNumberOfRegulars());
            }
            finally
            {
                theViewer.SetValue(null, viewerBefore);
                lock (typeof(TheAssigner))
                    theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void The_user_buttons_show_the_function_the_console_puts_on_its_user_key()
        {
            Assigner();
            new SlaveSoftKeyFunctionGroups();
            new UserButtonsGroups().BuildGroups();
            var key = new ReadonlyStringAssignerFunction(Unique("Key"), AssignerRegularity.PerConsole, 0, 0, "Talk");
            var button = new EventAssignerControl("UserButton.Switch", AssignerRegularity.PerConsole, 1, 3);
            GroupManager.Instance.Assign(new ControlGroupId("UserButtonsControls", AssignerRegularity.PerConsole, 1, 0),
                new FunctionGroupId("UserButtonsFunctions", AssignerRegularity.PerConsole, 0, 0));

            Assert.Equal("Talk", Shown(button, () => SlaveSoftKeyFunctionGroups.TheInstance.ReplaceFunction(SoftKeyGroupId.MuteUser, 3,
                new SoftKeyFunctionMenuItem("Talk", key.Id.Name, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here, false)), "Talk"));
        }

        [Fact]
        public void The_insert_switches_are_on_only_when_both_console_wide_selections_are()
        {
            // As the control tile's insert A and B switches: each joins the tile's insert page
            // selection with the screen's insert A or B selection, all console-wide at regular 0, index 0.
            TheAssigner assigner = Assigner();
            var page = new NetworkFunctionId(new ReadonlyLedAssignerFunction(Unique("InsertPage"), AssignerRegularity.PerConsole, 0, 0, LedStatus.On).Id);
            var insertA = new NetworkFunctionId(new ReadonlyLedAssignerFunction(Unique("InsertA"), AssignerRegularity.PerConsole, 0, 0, LedStatus.Off).Id);
            var insertB = new NetworkFunctionId(new ReadonlyLedAssignerFunction(Unique("InsertB"), AssignerRegularity.PerConsole, 0, 0, LedStatus.On).Id);
            var switchA = new ReferenceCollection(Unique("InsertASwitch"), AssignerRegularity.PerConsole, 0, 0, new[] { "InsA" }, new[] { page, insertA });
            var switchB = new ReferenceCollection(Unique("InsertBSwitch"), AssignerRegularity.PerConsole, 0, 0, new[] { "InsB" }, new[] { page, insertB });
            var probeA = new EventAssignerControl(Unique("ProbeA"), AssignerRegularity.PerConsole, 0, 0);
            var probeB = new EventAssignerControl(Unique("ProbeB"), AssignerRegularity.PerConsole, 0, 0);

            string off = LedValueEventArgs.Off.ToDisplayString(), on = LedValueEventArgs.On.ToDisplayString();
            Assert.Equal(off, Shown(probeA, () => assigner.AssignById(probeA, switchA.Id), off));
            Assert.Equal(on, Shown(probeB, () => assigner.AssignById(probeB, switchB.Id), on));
        }
    }
}

using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's menu lists manager: it builds the event source and destination menus and
    /// the soft key menu from its lists.
    /// </summary>
    public class MenuListsManagerTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private static readonly FieldInfo s_theViewer = typeof(PathNumMapViewer).GetField("s_theViewer", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void ManagerBuildsItsMenus()
        {
            // The manager reads the rehearse mode group names, whose monitor assigns its controls once, to the
            // assigner of its first use: make that the process's own (made here if there is none yet), not this
            // test's fresh one.
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                {
                    new TestAssigner();
                }
            }
            PRIRORA.ViewModel.Routing.RehearseModeGroupNamesMonitor.GetRehearseModeGroupName(1);
            object assignerBefore = s_theAssigner.GetValue(null);
            object viewerBefore = s_theViewer.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                // A path number map viewer of this test's own (this build's options map no regularity).
                s_theViewer.SetValue(null, null);
                new PathNumMapViewer();
                // The racks' and regulars' counts come from the ranges file in the config folder.
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
                var manager = new MenuListsManager();

                var source = manager.AssembleEventSourceMenu();
                var destination = manager.AssembleEventDestinationMenu();

                Assert.Equal("None", source[0].DisplayString);
                Assert.Equal(new[] { "Console Functions", "Path Functions" }, source.Skip(1).Take(2).Select(n => n.DisplayString));
                Assert.Equal("Status Messages", source.Last().DisplayString);
                Assert.DoesNotContain(destination, n => n.DisplayString == "Status Messages");
                Assert.Contains(destination[1].ReadOnlyChildren, n => n.DisplayString == "Tempo Link");
                Assert.DoesNotContain(source[1].ReadOnlyChildren, n => n.DisplayString == "Tempo Link");
                Assert.Equal(new[] { "None", "Menu Select", "Console Functions", "Path Functions", "FX Slot Select", "MIDI Event Reset", "Quick Controls" },
                    manager.AssembleSoftKeyMenu().Take(7).Select(n => n.DisplayString));
            }
            finally
            {
                s_theViewer.SetValue(null, viewerBefore);
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, assignerBefore);
                }
            }
        }
    }
}

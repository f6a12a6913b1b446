using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using Xunit;

namespace PRIRORA.Tests.FrontPanelShared
{
    /// <summary>
    /// The front panel's start makes the store and recall brightness controls: the surface, screen (and
    /// lights) brightness, each with a default and a store and a recall switch between the two.
    /// </summary>
    public class StoreAndRecallBrightnessControlsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void TheRecallSwitchSetsTheSurfaceBrightnessToItsDefaultAndLeavesTheScreenAlone()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                {
                    new TestAssigner();
                }
            }
            lock (typeof(PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary))
            {
                // The program registers the showfile storage items with its project client at start.
                if (PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary.TheItemDictionary == null)
                {
                    var client = new PRIRORA.ProjectLib.Client(ComponentType.FrontPanel, "Test", 1, 1);
                    client.SetAllowedLoadOrderedProjectItemNames(new List<string> { PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.Misc.ToString() });
                    new PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary(client);
                }
            }
            // The program's RalneRen init makes the app network mode viewer the controls follow; it is put back after.
            var viewerField = typeof(AppNetworkModeSettingsViewer).GetField("theSettingsViewer", BindingFlags.NonPublic | BindingFlags.Static);
            var viewerBefore = viewerField.GetValue(null);
            try
            {
                if (viewerBefore == null)
                {
                    new AppNetworkModeSettingsViewer(AssignerFunctionLocation.Here);
                }
                new StoreAndRecallBrightnessControls();
            }
            finally
            {
                viewerField.SetValue(null, viewerBefore);
            }

            Func<string, List<ValueEventArgs>, EventAssignerControl> control = (function, shown) =>
            {
                var c = new EventAssignerControl(function + "TestCtrl", AssignerRegularity.PerConsole, 0, 0);
                if (shown != null)
                {
                    c.DisplayChanged += (s, e) => shown.Add(e);
                }
                Assigner.TheAssigner.AssignById(c, new FunctionId(function, AssignerRegularity.PerConsole, 0, 0));
                return c;
            };
            var surfaceShown = new List<ValueEventArgs>();
            var screenShown = new List<ValueEventArgs>();
            var surface = control("SurfaceBrightness", surfaceShown);
            var screen = control("ScreenBrightness", screenShown);
            Func<List<ValueEventArgs>, double> last = shown => shown.OfType<RealValueEventArgs>().Last().RealValue;

            control("DefaultSurfaceBrightness", null).Send(new RealValueEventArgs(70));
            surface.Send(new RealValueEventArgs(30));
            screen.Send(new RealValueEventArgs(40));
            Assert.Equal(30, last(surfaceShown), 3);

            control("RecallDefaultSurfaceBrightness", null).Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            Assert.Equal(70, last(surfaceShown), 3);
            Assert.Equal(40, last(screenShown), 3);
        }
    }
}

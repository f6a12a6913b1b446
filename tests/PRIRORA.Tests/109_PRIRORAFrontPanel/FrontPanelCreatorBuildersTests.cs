using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Data.Automation.CueDetails;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.FrontPanel.AssignerConfig
{
    /// <summary>
    /// Builders the group creator runs: each is made by name, as the creator
    /// makes it, once a process, and its groups are read from the group manager.
    /// </summary>
    public class FrontPanelCreatorBuildersTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Assembly Part = typeof(CueOptionsViewModel).Assembly;

        private static readonly object BuildLock = new object();

        private static readonly HashSet<string> Built = new HashSet<string>();

        static FrontPanelCreatorBuildersTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private static void Build(string builder)
        {
            lock (typeof(TheAssigner))
                if (TheAssigner.TheAssigner == null)
                    new TestAssigner();
            // The path number and index displays read the process's one path number map viewer (another test may
            // have made it already).
            lock (typeof(PathNumMapViewer))
                if (typeof(PathNumMapViewer).GetField("s_theViewer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null)
                    new PathNumMapViewer();
            lock (BuildLock)
            {
                if (Built.Add(builder))
                {
                    var type = Part.GetType("PRIRORA.FrontPanel.AssignerConfig." + builder, true);
                    ((GroupBuilder)Activator.CreateInstance(type, true)).BuildGroups();
                }
            }
        }

        private static List<FunctionId> Functions(string group, AssignerRegularity regularity, int regular)
        {
            return Singleton<GroupManager>.Instance.FindFunctionGroup(new FunctionGroupId(group, regularity, regular, 0)).GetFunctionIds().ToList();
        }

        /// <summary>
        /// The all-pass page selection starts on its Q page, the entry marked default-selected, not on its first.
        /// </summary>
        [Fact]
        public void FrontPanelPageSelectionStartsOnTheEntryMarkedDefaultSelected()
        {
            Build("FPGroupSharedFunctions");

            var initial = ((IEnumerable<GroupSelectionFunction>)typeof(GroupSelectionFunction)
                .GetField("initialSelections", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Select(f => f.Id.Name).ToList();
            Assert.Contains("SelectFunctionPanelAllPassQPage", initial);
            Assert.DoesNotContain("SelectFunctionPanelAllPassFreqPage", initial);
        }

        /// <summary>The monitor mode's aux group pairs the aux select with its selected value.</summary>
        [Fact]
        public void MonitorModeGroupSelectsTheBusTypesDestination()
        {
            Build("GroupBuilders.MonitorModeGroups");

            var functions = Functions("MonitorMode.PerAuxFunctions", AssignerRegularity.PerConsole, 0);
            Assert.Equal(new[] { "SelectAux", "SelectedAux" }, functions.Select(f => f.Name));
        }

        /// <summary>
        /// A bus type's screen query functions page its buses and hold a bus details group of sixty slots, one per
        /// query control.
        /// </summary>
        [Fact]
        public void ScreenQueryFunctionsPageTheBusTypeOverSixtySlots()
        {
            Build("GroupBuilders.ScreenQueryGroups");

            var group = Singleton<GroupManager>.Instance.FindFunctionGroup(new FunctionGroupId("ScreenQueryFunctionsPerAux", AssignerRegularity.PerConsole, 1, 0));
            Assert.Equal("TabletScreenQueryPerAuxPaging", group.GetFunctionIds().First().Name);
            var details = Singleton<GroupManager>.Instance.FindFunctionGroup(new FunctionGroupId("ScreenQueryPerAuxBusDetailsFunctions", AssignerRegularity.PerAux, 1, 0));
            Assert.Equal(60, details.NumFunctionGroups);
        }

        /// <summary>
        /// The matrix outputs' groups stand at the matrix channels the matrix layers hold, where the output bank
        /// assigner assigns them, each headed by its output's number display.
        /// </summary>
        [Fact]
        public void MatrixOutputGroupsStandAtTheMatrixChannels()
        {
            Build("GroupBuilders.MatrixGroups");

            FunctionId display = Functions("MatrixOutputFunctions", AssignerRegularity.PerMatrixChan, 2).First();
            Assert.Equal("RegularFormatDisplay.OUT {0:00}", display.Name);
            Assert.Equal(AssignerRegularity.PerMatrixChan, display.Regularity);
            Assert.Equal(2, display.Regular);
            // The start's matrix assigners ask the GUI's twelve columns at strips 1 to 12.
            Assert.NotNull(Singleton<GroupManager>.Instance.FindControlGroup(new ControlGroupId("MatrixOutputControls", AssignerRegularity.PerStrip, 12, 0)));
            Assert.NotNull(Singleton<GroupManager>.Instance.FindControlGroup(new ControlGroupId("CrosspointSelectControls", AssignerRegularity.PerStrip, 12, 0)));
            Assert.NotEmpty(Functions("CrosspointSelectFunctions", AssignerRegularity.PerStrip, 12));
        }

        /// <summary>The I/O setup builds the functions of both internal I/O units, A (regular 1) and B (2).</summary>
        [Fact]
        public void IoSetupBuildsBothInternalUnits()
        {
            Build("GroupBuilders.IOSetupGroups");

            Assert.NotEmpty(Functions("InternalIOFunctions", AssignerRegularity.PerInternalIO, 1));
            Assert.NotEmpty(Functions("InternalIOFunctions", AssignerRegularity.PerInternalIO, 2));
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.AssignerConfig;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.FrontPanelShared
{
    public class FrontPanelSharedTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process: every test uses this one.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".110." + Interlocked.Increment(ref s_next);

        public FrontPanelSharedTests()
        {
            // Functions register with the assigner as they are made.
            _ = s_assigner.Value;
        }

        [Fact]
        public void TheQueryStateSwitchFollowsThePressesOfTheControlItIsAssignedTo()
        {
            var function = new QueryStateFunction(Unique("QueryState"), AssignerRegularity.PerConsole, 0, 0);
            var control = new EventAssignerControl(Unique("Control"), AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(control, ((AssignableFunction)function.GenericAssignerFunction).Id);

            Assert.False(function.LocallyOnWithoutGrouping);
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.True(function.LocallyOnWithoutGrouping);
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.False(function.LocallyOnWithoutGrouping);
        }

        /// <summary>The query events the program's query manager raises.</summary>
        private sealed class TestQueryEvents : IHandlesQueryEvents
        {
            public event OnQuery OnQueryEvent;
            public event OnQueryResult OnQueryResultEvent { add { } remove { } }
            public event OnUnQuery OnUnQueryEvent;

            public void Query(bool isUpdate, bool fromMasterTile) =>
                OnQueryEvent?.Invoke(new OnQueryInfo(null, null, isUpdate, default(QueryMode), default(ShowMode), null, fromMasterTile));

            public void UnQuery() => OnUnQueryEvent?.Invoke();
        }

        private static readonly object s_storageLock = new object();

        /// <summary>
        /// The console-wide "show query on focus fader" switch the lock listens to, pressed on once
        /// (the program's own function of that name is made by the program's start).
        /// </summary>
        private static readonly Lazy<QueryStateFunction> s_showQueryOnFocusFader = new Lazy<QueryStateFunction>(() =>
        {
            var function = new QueryStateFunction("ShowQueryOnFocusFader", AssignerRegularity.PerConsole, 0, 0);
            Press(function.GenericAssignerFunction);
            return function;
        });

        private static EventAssignerControl Press(object function)
        {
            var control = new EventAssignerControl(Unique("Press"), AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(control, ((AssignableFunction)function).Id);
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            return control;
        }

        /// <summary>A locked focus fader lock on a selected channel path, with a query source.</summary>
        private static FocusFaderLockStateFunction LockedFaderLock(TestQueryEvents queries)
        {
            lock (s_storageLock)
            {
                // The program registers the showfile storage items with its project client at start.
                if (PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary.TheItemDictionary == null)
                {
                    var client = new PRIRORA.ProjectLib.Client(ComponentType.FrontPanel, "Test", 1, 1);
                    client.SetAllowedLoadOrderedProjectItemNames(new List<string> { PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.Misc.ToString() });
                    new PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary(client);
                }
            }
            Assert.True(s_showQueryOnFocusFader.Value.LocallyOnWithoutGrouping);
            string pathName = Unique("SelectedPath");
            new RegularityRegularDisplayFunction(pathName, AssignerRegularity.PerChan, 3, 0);
            var faderLock = new FocusFaderLockStateFunction(Unique("FaderLock"), AssignerRegularity.PerConsole, 0, 0,
                new NetworkFunctionId(pathName, AssignerRegularity.PerChan, 3, 0, AssignerFunctionLocation.Here), queries);
            Press(faderLock.GenericAssignerFunction);
            Assert.True(faderLock.CurrentBoolValue.BoolValue);
            return faderLock;
        }

        [Fact]
        public void TheFocusFaderLockIsDroppedWhileAQueryShowsOnTheFaderAndPutBackAfter()
        {
            var queries = new TestQueryEvents();
            var faderLock = LockedFaderLock(queries);

            queries.Query(false, false);
            Assert.False(faderLock.CurrentBoolValue.BoolValue);
            // An update of the running query must not save the dropped state as the one to restore.
            queries.Query(true, false);
            queries.UnQuery();
            Assert.True(faderLock.CurrentBoolValue.BoolValue);
        }

        [Fact]
        public void AQueryFromTheMasterTileLeavesTheFocusFaderLockAlone()
        {
            var queries = new TestQueryEvents();
            var faderLock = LockedFaderLock(queries);

            queries.Query(false, true);
            Assert.True(faderLock.CurrentBoolValue.BoolValue);
            queries.UnQuery();
            Assert.True(faderLock.CurrentBoolValue.BoolValue);
        }

        [Fact]
        public void TheScreenStripLabelAdaptorsPassEachOfTheTwelveStripsSwitchesThrough()
        {
            // The program builds the screen strips' adaptors once, at its start.
            new ScreenStripFunctionPanelLabelAdaptors().BuildGroups();
            Assert.Equal(12, ScreenStripFunctionPanelLabelAdaptors.AdaptorsCount);

            // What the strip 5 panel's top left switch control is given, its adaptor's function drives.
            var target = new QueryStateFunction(Unique("Strip5Target"), AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(
                new ControlId(ScreenStripFunctionPanelLabelAdaptors.ScreenStripPrefix + FunctionPanelLabelAdaptor.TopLeftSwitchNameSuffix, AssignerRegularity.PerStrip, 5, 0),
                ((AssignableFunction)target.GenericAssignerFunction).Id);
            var press = new EventAssignerControl(Unique("Press"), AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(press, ScreenStripFunctionPanelLabelAdaptors.GetLabelAdapter(5).TopLeftSwitchFunctionId);
            press.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            Assert.True(target.LocallyOnWithoutGrouping);
        }

        [Fact]
        public void TheSpillInfoDisplayOfAChannelViewShowsItsLegendAndTakesNoInput()
        {
            // The spill helpers assign a display to "SpillInfo" of their channel view by name.
            new SpillInfoAssignerFunction(47);
            var display = new EventAssignerControl(Unique("SpillInfoDisplay"), AssignerRegularity.PerConsole, 0, 0);
            var prepares = new BlockingCollection<PrepareEventArgs>();
            display.PrepareChanged += (s, e) => prepares.Add(e);
            s_assigner.Value.AssignByName(display, "SpillInfo", AssignerRegularity.PerConsole, 0, 47);

            var shown = false;
            while (!shown && prepares.TryTake(out var prepare, TimeSpan.FromSeconds(5)))
                shown = prepare.Legends != null && Array.IndexOf(prepare.Legends, "Spill Info") >= 0 && prepare.InputValid == InputValidity.InputInvalid;
            Assert.True(shown);
        }
    }
}

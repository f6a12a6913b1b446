using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.AudioServer.SystemHealth;
using PRIRORA.NetworkTypes;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// Steps of the audio server's start (AudioServerApp): the routing lockdown project state
    /// monitor (scrambled ServerEditor), the health data source, the ownership provider and a
    /// showfile quick load slot (scrambled SolutionDictionary, made by the quick load functions).
    /// Each is made once per process, as the start makes it: their controls and functions have
    /// fixed names. The lockdown registry takes one project state monitor and the assigner one
    /// function of a name, so where other parts' tests register theirs, the test stands theirs
    /// aside while it runs and puts them back.
    /// </summary>
    public class AudioServerStartStepsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Displays what the test gives it.</summary>
        private sealed class EchoFunction : AssignerFunction
        {
            public EchoFunction(string name, DisplayAs displayAs = DisplayAs.DisplayAsString)
                : base(name, AssignerRegularity.PerConsole, 0, 0, displayAs, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner))
                return Assigner.TheAssigner ?? new TestAssigner();
        }

        private static readonly Assembly AudioServer = typeof(ConsoleOscIpAddressAssignerFunction).Assembly;

        /// <summary>Runs the body with the assigner's function of that id (if any) stood aside; what the body registers under it goes.</summary>
        private static void WithoutFunction(FunctionId id, Action body)
        {
            var functions = (IDictionary)typeof(Assigner).GetField("_localFunctions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TheAssigner());
            object before;
            lock (functions) { before = functions[id.HashU64]; functions.Remove(id.HashU64); }
            try
            {
                body();
            }
            finally
            {
                lock (functions) { functions.Remove(id.HashU64); if (before != null) functions[id.HashU64] = before; }
            }
        }

        private static readonly Lazy<HealthDataSource> s_health = new Lazy<HealthDataSource>(() =>
        {
            TheAssigner();
            return new HealthDataSource();
        });


        [Fact]
        public void TheRoutingLockdownMonitorSeesALoadOrClearOnlyWhileItRuns()
        {
            TheAssigner();
            var registry = Singleton<LockdownRegistry>.Instance;
            var monitorField = typeof(LockdownRegistry).GetField("m_projectStateMonitor", BindingFlags.NonPublic | BindingFlags.Instance);
            var registered = monitorField.GetValue(registry);
            monitorField.SetValue(registry, null);
            object monitor;
            try
            {
                monitor = Activator.CreateInstance(AudioServer.GetType("AudioServer.ServerEditor"), true);
                Assert.Same(monitor, monitorField.GetValue(registry));
            }
            finally
            {
                monitorField.SetValue(registry, registered);
            }
            var inProgress = monitor.GetType().GetProperty("IsLoadOrClearInProgress");
            // The project server's command details reach the monitor's control.
            var details = new EchoFunction("Test.ShowfileCommandDetails." + Guid.NewGuid());
            TheAssigner().AssignById(new ControlId("RoutingLockdownProjectStateMonitor.ProjectState", AssignerRegularity.PerConsole, 0, 0), details);

            details.SendToDisplays(new CommandDetailsValueEventArgs(CommandType.UserLoad, new List<ClientParticipantData>(), true));
            Assert.True((bool)inProgress.GetValue(monitor));
            details.SendToDisplays(new CommandDetailsValueEventArgs(CommandType.UserLoad, new List<ClientParticipantData>(), false));
            Assert.False((bool)inProgress.GetValue(monitor));
            details.SendToDisplays(new CommandDetailsValueEventArgs(CommandType.Clear, new List<ClientParticipantData>(), true));
            Assert.True((bool)inProgress.GetValue(monitor));
            // A save running is no load or clear.
            details.SendToDisplays(new CommandDetailsValueEventArgs(CommandType.UserSave, new List<ClientParticipantData>(), true));
            Assert.False((bool)inProgress.GetValue(monitor));
        }

        [Fact]
        public void TheDanteAdaptersHealthFollowsTheSelectedAdaptersConnectionLed()
        {
            var selection = new EchoFunction("DanteSecondary AdapterSelection");
            var statusList = new EchoFunction("AdaptersConnectionStatusList");
            var health = s_health.Value;

            selection.SendToDisplays(new TextValueEventArgs("eth1"));
            var connected = new AdapterConnectionStatusLedValueEventArgs();
            connected.SetAdapterIdentifier("eth1");
            connected.SetLedValueEventArgs(LedValueEventArgs.On);
            statusList.SendToDisplays(new AdaptersConnectionStatusListValueEventArgs(new List<AdapterConnectionStatusLedValueEventArgs> { connected }));

            // No primary adapter is selected: its health is unknown; the selected secondary's LED is lit.
            Assert.Same(SysHealthStatusData.Unknown, DataCache.Instance.GetCachedData(SysHealthInfoType.DanteNicPrimary));
            Assert.Same(SysHealthStatusData.Good, DataCache.Instance.GetCachedData(SysHealthInfoType.DanteNicSecondary));
        }

        [Fact]
        public void TheOwnershipNameSetOnTheDeskReachesTheOwnershipProvider()
        {
            var name = new FunctionId("Dante.OwnershipName", AssignerRegularity.PerConsole, 0, 0);
            // As the program's start sets it before the storage that the name function keeps.
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            // The provider's command goes under a DANTE level, made here when the Dante diagnostics
            // have not put theirs in yet; it is taken out again so that theirs is the one they add.
            var root = Singleton<PRIRORA.CmdInterp.Interp>.Instance.CurrentLevel;
            while (root.LastLevel != null)
                root = root.LastLevel;
            bool hadDante = root.RegisterProcess("DANTE") != null;
            try
            {
                WithoutFunction(name, () =>
                {
                    var ownership = new ConfiguredOwnershipProvider();
                    int changes = 0;
                    ownership.OwnershipNameChanged += (s, e) => changes++;
                    var desk = new EventAssignerControl("Test.OwnershipName." + Guid.NewGuid(), AssignerRegularity.PerConsole, 0, 0);
                    TheAssigner().AssignById(desk, name);

                    desk.Send(new TextValueEventArgs("Stage Left"));
                    Assert.Equal("Stage Left", ownership.OwnershipName);
                    Assert.Equal(1, changes);
                    // The same name again is no change.
                    desk.Send(new TextValueEventArgs("Stage Left"));
                    Assert.Equal(1, changes);
                    // Without a backup audio server the one owner is always the active one.
                    Assert.True(ownership.IsActiveOwner);
                });
            }
            finally
            {
                if (!hadDante)
                    root.RemoveCmd(root.RegisterProcess("DANTE"));
            }
        }

        [Fact]
        public void AQuickLoadSlotLightsOnlyWhileItsShowfileIsTheCurrentShow()
        {
            TheAssigner();
            var slot = Activator.CreateInstance(AudioServer.GetType("AudioServer.SolutionDictionary"), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { "Test.ShowfileQuickLoad." + Guid.NewGuid(), AssignerRegularity.PerConsole, 0, 1, new[] { "Load" } }, null);
            var desk = new EventAssignerControl("Test.QuickLoadLed." + Guid.NewGuid(), AssignerRegularity.PerConsole, 0, 1);
            var shown = new List<ValueEventArgs>();
            desk.DisplayChanged += (s, e) => shown.Add(e);
            TheAssigner().Assign(desk, (AssignableFunction)slot);
            var register = slot.GetType().GetMethod("AllocateCommand");
            var current = slot.GetType().GetMethod("EnableToolbar");

            register.Invoke(slot, new object[] { "/shows/Concert.show" });
            current.Invoke(slot, new object[] { "/shows/../shows/CONCERT.show" });
            Assert.Equal(LedStatus.On, ((LedValueEventArgs)shown[shown.Count - 1]).LedStatus);
            current.Invoke(slot, new object[] { "/shows/Rehearsal.show" });
            Assert.Equal(LedStatus.Off, ((LedValueEventArgs)shown[shown.Count - 1]).LedStatus);
        }
    }
}

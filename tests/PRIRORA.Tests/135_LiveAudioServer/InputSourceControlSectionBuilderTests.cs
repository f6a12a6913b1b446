using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AudioServer;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The server's input source control section builder (the export ProcessDesigner takes): a channel section's
    /// controllers, each mapped to its parameter, and the section's supplementary functions, named as the section names them.
    /// </summary>
    public class InputSourceControlSectionBuilderTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void ASectionGetsItsMappedControllersAndSupplementaryFunctions()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var builder = (IBuildsInputSourceControlSectionParameterControllers)Activator.CreateInstance(
                    Assembly.Load("LiveAudioServer").GetType("LiveAudioServer.InputSourceControlSectionParameterControllersBuilder", true), true);

                AssignerFunction[] supplementary;
                ParameterController[] controllers = builder.BuildParameterControllers(
                    stem => new FunctionId(stem + " A", AssignerRegularity.PerDspChan, 2, 0), AutoSection.Input, out supplementary);

                Assert.Contains(controllers, c => c is AnalogueGainParameterController);
                Assert.Contains(controllers, c => c is GainOffsetParameterController);
                Assert.All(controllers, c => Assert.NotNull(c.MappingKey));
                var names = supplementary.Select(f => f.Id.Name).ToList();
                Assert.Contains("MomentaryGainAudition A", names);
                Assert.Contains("NudgeIncrementActiveNetIoGainCompensationPoint A", names);
                Assert.Contains("LedStatusActiveNetIoGainCompensatingTrim A", names);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void AnOlderSnapshotsHighSensitivityIsKeptAndSetFromTheInputModeByTheAdcUpgrade()
        {
            // The builder's registered ADC upgrader: inputs 1 and 2 of a channel path's configuration mementos.
            var upgrader = (ISnapshotStorageGenericStorageUpgrader)Activator.CreateInstance(typeof(SnapshotStorageGenericStorageUpgrader<>).MakeGenericType(
                Assembly.Load("LiveAudioServer").GetType("LiveAudioServer.SymbolSerializerDriveConverter+EditorScopeDriveConverter", true)));
            SnapshotStorageGenericStorage.SnapshotGenericStorageMemento Memento(string name, ValueEventArgs value) =>
                new SnapshotStorageGenericStorage.SnapshotGenericStorageMemento
                {
                    Name = name, Regularity = AssignerRegularity.PerChan, Regular = 3, Index = 1, AutoSection = AutoSection.AudioConfiguration, Value = value
                };
            var mementos = new[]
            {
                Memento("AnalogueInputMode", EnumValueEventArgs<AnalogueInputMode>.GetEnumValueEventArgs(AnalogueInputMode.Mic)),
                Memento("MicGain", new RealValueEventArgs(30.0)),
                Memento("HighSensitivity", BoolValueEventArgs.False)
            };
            var snapshot = new Snapshot();
            foreach (var memento in mementos)
                snapshot.Add(memento);

            upgrader.UpgradeStarts(snapshot);
            foreach (var memento in mementos)
                upgrader.UpgradeMemento(snapshot, 6, memento);
            upgrader.UpgradeEnds(snapshot, 6, new List<UpgradeDowngradeMetadata> { new PathFormatterUpgradeDowngradeMetadata(3, AssignerRegularity.PerChan) });

            var input1 = snapshot.Mementos.OfType<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>().Where(m => m.Index == 1).ToList();
            Assert.Equal(new[] { "Gain", "HighSensitivity" }, input1.Select(m => m.Name).OrderBy(n => n));
            Assert.True(((BoolValueEventArgs)input1.Single(m => m.Name == "HighSensitivity").Value).BoolValue);
            Assert.Equal(29.6, ((RealValueEventArgs)input1.Single(m => m.Name == "Gain").Value).RealValue, 6);
        }
    }
}

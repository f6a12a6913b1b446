using System;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The "Server Settings" step (scrambled ConnectionInfo): the enabled sync source is kept apart
    /// from the priority one, and the priority source is never moved.
    /// </summary>
    public class AudioServerSettingsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void TheEnabledSyncSourceMovesOffThePrioritySource()
        {
            var platform = ProcessUtil.SoftwarePlatform;
            try
            {
                // The sources are kept in the console settings file, under the platform's config folder.
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
                lock (typeof(Assigner))
                    if (Assigner.TheAssigner == null) new TestAssigner();
                var type = typeof(ConsoleOscIpAddressAssignerFunction).Assembly.GetType("AudioServer.ConnectionInfo");
                var settings = Activator.CreateInstance(type, true);
                Func<string, EnumGenericFunction<SyncSource>> source = name =>
                    (EnumGenericFunction<SyncSource>)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(settings);
                var priority = source("prioritySource");
                var enabled = source("enabledSource");

                priority.SetValue(EnumValueEventArgs<SyncSource>.GetEnumValueEventArgs(SyncSource.Internal));
                Assert.Equal(SyncSource.Word, enabled.CurrentEnumValue.EnumValue);

                enabled.SetValue(EnumValueEventArgs<SyncSource>.GetEnumValueEventArgs(SyncSource.Internal));
                Assert.Equal(SyncSource.Internal, priority.CurrentEnumValue.EnumValue);
                Assert.Equal(SyncSource.Word, enabled.CurrentEnumValue.EnumValue);
            }
            finally
            {
                ProcessUtil.SetSoftwarePlatform(platform);
            }
        }
    }
}

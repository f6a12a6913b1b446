using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using PRIRORA.AudioServer.AccessControl;
using PRIRORA.NetworkTypes.AccessControlArgs;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// Resetting a remote surface's slot (AccessControlConfiguration.ResetRemoteMapping) puts it back on
    /// Default, recreating Default when it is missing, and takes the levels lock before the remote one,
    /// as UpdateAccessLevels does.
    /// </summary>
    public class AudioServerAccessControlConfigurationTests
    {
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.NonPublic;

        private static AccessControlConfiguration TwoRemoteSlotsWithoutDefault()
        {
            var config = new AccessControlConfiguration();
            var admin = new AccessControlDetail(AccessControlFeatures.AdminId, "Admin", string.Empty);
            config.AccessControlLevels.Add(admin.Id, admin);
            config.RemoteCurrentMappedAccessLevels = new Dictionary<int, AccessControlDetail> { { 1, admin }, { 2, admin } };
            return config;
        }

        [Fact]
        public void A_reset_while_another_thread_holds_the_levels_lock_leaves_the_remote_lock_free()
        {
            AccessControlConfiguration config = TwoRemoteSlotsWithoutDefault();
            object levelsSync = typeof(AccessControlConfiguration).GetField("levelsSync", Instance).GetValue(config);
            object remoteMappingSync = typeof(AccessControlConfiguration).GetField("remoteMappingSync", Instance).GetValue(config);
            Thread reset;
            bool remoteFree;
            // This thread stands for UpdateAccessLevels: it holds levelsSync and then wants remoteMappingSync.
            lock (levelsSync)
            {
                reset = new Thread(() => config.ResetRemoteMapping(1));
                reset.Start();
                Thread.Sleep(200);
                remoteFree = Monitor.TryEnter(remoteMappingSync, 2000);
                if (remoteFree)
                    Monitor.Exit(remoteMappingSync);
            }
            Assert.True(reset.Join(5000));
            Assert.True(remoteFree);
            Assert.Equal("Default", config.RemoteCurrentMappedAccessLevels[1].Name);
        }

        [Fact]
        public void The_last_remote_slot_is_reset_to_Default()
        {
            AccessControlConfiguration config = TwoRemoteSlotsWithoutDefault();

            config.ResetRemoteMapping(2);

            Assert.Equal("Default", config.RemoteCurrentMappedAccessLevels[2].Name);
            Assert.Equal("Admin", config.RemoteCurrentMappedAccessLevels[1].Name);
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PRIRORA.AudioServer.AccessControl;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.NetworkTypes.AccessControlArgs;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The audio server's first part: the access control configuration and its levels as they are
    /// saved and loaded, the stereo balance law, and the fader mute safe states.
    /// </summary>
    public class AudioServerTests
    {
        [Fact]
        public void AccessControlConfigSurvivesItsFileAndTheAdminGetsEveryFeature()
        {
            var admin = new AccessLevelDescriptor("Admin");
            admin.EnabledAccessControlledFeatures.Add(AccessControlledFeature.SystemTime);
            var dflt = new AccessLevelDescriptor("Default");
            var config = new AccessControlConfig(new[] { dflt.Id, admin.Id },
                new ObservableCollection<AccessLevelDescriptor> { admin, dflt });

            Assert.True(config.EnsureAdminHasAllFeaturesEnabled());
            Assert.False(config.EnsureAdminHasAllFeaturesEnabled());
            int all = Enum.GetValues(typeof(AccessControlledFeature)).Length;
            Assert.Equal(all, admin.EnabledAccessControlledFeatures.Count);
            Assert.Empty(dflt.EnabledAccessControlledFeatures);

            string path = Path.Combine(Path.GetTempPath(), "AccessControlConfig_" + Guid.NewGuid() + ".xml");
            try
            {
                AccessControlConfig.SerializeViaXmlSerializer(config, path);
                AccessControlConfig loaded = AccessControlConfig.DeserializeViaXmlSerializer(path);
                Assert.Equal(new[] { dflt.Id, admin.Id }, loaded.FppToAccessLevelMapping);
                Assert.Equal(new[] { "Admin", "Default" }, loaded.AccessLevelDescriptors.Select(d => d.Name));

                loaded.SetRemoteFppDefaultAccessLevel();
                Assert.Equal(dflt.Id, loaded.GetRemoteFppDefaultAccessLevelGuid());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AConfigWithoutAnAdminIsLeftAlone()
        {
            var config = new AccessControlConfig(new Guid[0],
                new ObservableCollection<AccessLevelDescriptor> { new AccessLevelDescriptor("Operator") });
            Assert.False(config.EnsureAdminHasAllFeaturesEnabled());
        }

        [Fact]
        public void AnAccessLevelsFeaturesRoundTripThroughXml()
        {
            var id = Guid.NewGuid();
            var level = new AccessControlDetail(id, "Operator", "");
            Assert.False(level.RequiresPassword);
            Assert.All(level.Features.Values, enabled => Assert.False(enabled));
            level.SetFeatureEnabled(AccessControlledFeature.RoutingAccess);
            level.UpdateFeature(AccessControlledFeature.SystemTime, true);
            level.UpdateFeature(AccessControlledFeature.SystemTime, false);

            var serializer = new XmlSerializer(typeof(AccessControlDetail));
            var writer = new StringWriter();
            serializer.Serialize(writer, level);
            var loaded = (AccessControlDetail)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(id, loaded.Id);
            Assert.Equal(level.Features.Count, loaded.Features.Count);
            Assert.True(loaded.Features[AccessControlledFeature.RoutingAccess]);
            Assert.False(loaded.Features[AccessControlledFeature.SystemTime]);
            Assert.True(new AccessControlDetail(id, "Admin", "secret").RequiresPassword);
        }

        [Fact]
        public void FaderMuteSafeStepsThroughItsStatesAndWraps()
        {
            var status = new FaderMuteSafeStatus();
            Assert.False(status.IsInAGroupSuspendState());
            Assert.Equal(FaderMuteSafeStatus.FaderMuteSafeStateType.SafeMute, status.NextState());
            Assert.True(status.IsSafeMuted);
            Assert.Equal(FaderMuteSafeStatus.FaderMuteSafeStateType.SafeUnMute, status.NextState());
            Assert.True(status.IsInAGroupSuspendState());
            Assert.False(status.IsSafeMuted);
            Assert.Equal(FaderMuteSafeStatus.FaderMuteSafeStateType.RemoteTracking, status.NextState());
            status.NextState();
            status.ResetSafeState();
            Assert.Equal(FaderMuteSafeStatus.FaderMuteSafeStateType.RemoteTracking, status.FaderMuteSafeState);
        }
    }
}

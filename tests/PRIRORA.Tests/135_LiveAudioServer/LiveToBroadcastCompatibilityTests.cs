using System;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.Blacklight;
using PRIRORA.Tests.LocalIOGenericControl;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The live audio server's live-to-broadcast compatibility controller (a server bootstrap component on the
    /// MADI-on-Blacklight controller and the Blacklight port drivers, 015's test builds them): the primary
    /// Blacklight ports are in the compatibility mode while the MADI on Blacklight runs at 96 kHz.
    /// </summary>
    [Collection("Blacklight")]
    public class LiveToBroadcastCompatibilityTests
    {
        [Fact]
        public void The_primary_ports_follow_the_MADI_on_Blacklight_rate_into_the_compatibility_mode()
        {
            PrimaryBlacklightPortDriver port = BlacklightFixture.Port;
            // The MADI-on-Blacklight controller without MADI port ranges: its rate changes reach the controller.
            var madiController = (GlobalMadiOnBlacklightController)FormatterServices.GetUninitializedObject(typeof(GlobalMadiOnBlacklightController));
            typeof(BulkIOFamilyController).GetProperty("MadiPortRangeControllers").SetValue(madiController, new MadiPortRangeController[0]);
            MethodInfo rateChanged = typeof(BulkIOFamilyController).GetMethod("HandleIORangeSampleRateChanged", BindingFlags.NonPublic | BindingFlags.Instance);

            object viewerBefore = InternalIOBootstrapTests.ProgramSettings();
            try
            {
                Type type = Assembly.Load("LiveAudioServer").GetType("LiveAudioServer.ContextSettingsDirectoryManager");
                Activator.CreateInstance(type, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { BlacklightFixture.Manager, madiController }, null);
                Assert.False(port.IsInLiveToBroadcastCompatibilityMode);

                rateChanged.Invoke(madiController, new object[] { SampleRate.Rate96000 });
                Assert.True(port.IsInLiveToBroadcastCompatibilityMode);
            }
            finally
            {
                rateChanged.Invoke(madiController, new object[] { SampleRate.Rate48000 });
                InternalIOBootstrapTests.ViewerField.SetValue(null, viewerBefore);
            }
            Assert.False(port.IsInLiveToBroadcastCompatibilityMode);
        }
    }
}

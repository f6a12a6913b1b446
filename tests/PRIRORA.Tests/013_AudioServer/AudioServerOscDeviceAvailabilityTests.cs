using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The OSC device availability functions (013's OscDeviceAvailabilityByPathRegularityFunctions) tell which
    /// device types an OSC control path may take (a Sync device none, the others all) and that other path
    /// regularities take none; made on a fresh assigner (the program's is put back after).
    /// </summary>
    public class AudioServerOscDeviceAvailabilityTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void An_osc_control_path_takes_every_device_type_but_sync()
        {
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            // The device singletons the functions read are made on the program's assigner, as the program makes them.
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            }
            _ = OscDeviceSettingsManager.Instance;
            _ = OscDevices.Instance;
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }

                var availability = new OscDeviceAvailabilityByPathRegularityFunctions();

                Assert.True(availability.DeviceTypeIsValidForPathRegularity(OscDeviceType.Lisa, AssignerRegularity.PerOscControlPath));
                Assert.True(availability.DeviceTypeIsValidForPathRegularity(OscDeviceType.Spacemap, AssignerRegularity.PerOscControlPath));
                Assert.False(availability.DeviceTypeIsValidForPathRegularity(OscDeviceType.Sync, AssignerRegularity.PerOscControlPath));
                Assert.False(availability.DeviceTypeIsValidForPathRegularity(OscDeviceType.Lisa, AssignerRegularity.PerChan));
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}

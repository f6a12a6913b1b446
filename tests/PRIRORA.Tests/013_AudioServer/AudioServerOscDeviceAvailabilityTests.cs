using System;
using System.Collections.Generic;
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
    /// The OSC device availability functions of the "Init OSC Control" step (013's
    /// OscDeviceAvailabilityByPathRegularityFunctions): each OSC control path is offered the devices in
    /// display order, and the Sigma desk, once on one control path, is offered to the others no more.
    /// </summary>
    public class AudioServerOscDeviceAvailabilityTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_registered = typeof(OscDevices).GetField("OscDeviceRegistered", BindingFlags.NonPublic | BindingFlags.Instance);

        static AudioServerOscDeviceAvailabilityTests()
        {
            // The path counts come from the regularity ranges file, found through the platform's folders.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void A_sigma_on_one_control_path_is_offered_to_the_others_no_more()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            }
            Assert.True(global::PRIRORA.Tests.OscControl.OscControlTests.s_initialised.Value);
            OscDeviceSettingsManager.Instance.BuildOscDevicesSettingsFromData(null);
            object assignerBefore = s_theAssigner.GetValue(null);
            var registeredBefore = (Delegate)s_registered.GetValue(OscDevices.Instance);
            try
            {
                // A fresh assigner, so the availability functions made here do not clash with other tests' ones.
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var availability = new OscDeviceAvailabilityByPathRegularityFunctions();
                List<int> offered = null;
                var display = new EventAssignerControl("AvailableOscDeviceIndicesDisplay", AssignerRegularity.PerOscControlPath, 2, 0);
                display.DisplayChanged += (sender, e) => offered = new List<int>(((IntListValueEventArgs)e).IntListValue);
                Assigner.TheAssigner.AssignById(display, new FunctionId("AvailableOscDeviceIndices", AssignerRegularity.PerOscControlPath, 2, 0));

                // Sigma, L-ISA, Spacemap, d&b Soundscape, Generic: the display order of the five devices.
                Assert.Equal(new[] { 1, 2, 3, 5, 4 }, offered);

                availability.DeviceAssignedToOscControlPath(1, OscDeviceType.Sigma, 1);
                Assert.Equal(new[] { 2, 3, 5, 4 }, offered);
                Assert.False(availability.DeviceTypeIsValidForPathRegularity(OscDeviceType.Sigma, AssignerRegularity.PerOscControlPath));

                availability.DeviceUnassignedFromOscControlPath(1, OscDeviceType.Sigma, 1);
                Assert.Equal(new[] { 1, 2, 3, 5, 4 }, offered);
                Assert.True(availability.DeviceTypeIsValidForPathRegularity(OscDeviceType.Sigma, AssignerRegularity.PerOscControlPath));
            }
            finally
            {
                s_registered.SetValue(OscDevices.Instance, registeredBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void A_control_path_that_gives_back_its_sigma_while_another_holds_one_can_take_it_again()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            }
            Assert.True(global::PRIRORA.Tests.OscControl.OscControlTests.s_initialised.Value);
            OscDeviceSettingsManager.Instance.BuildOscDevicesSettingsFromData(null);
            object assignerBefore = s_theAssigner.GetValue(null);
            var registeredBefore = (Delegate)s_registered.GetValue(OscDevices.Instance);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var availability = new OscDeviceAvailabilityByPathRegularityFunctions();
                List<int> offered = null;
                var display = new EventAssignerControl("AvailableOscDeviceIndicesDisplay", AssignerRegularity.PerOscControlPath, 1, 0);
                display.DisplayChanged += (sender, e) => offered = new List<int>(((IntListValueEventArgs)e).IntListValue);
                Assigner.TheAssigner.AssignById(display, new FunctionId("AvailableOscDeviceIndices", AssignerRegularity.PerOscControlPath, 1, 0));

                // Control paths 1 and 2 take a Sigma; path 1 gives its one back while path 2 keeps its own.
                availability.DeviceAssignedToOscControlPath(1, OscDeviceType.Sigma, 1);
                Assert.Equal(new[] { 1, 2, 3, 5, 4 }, offered);
                availability.DeviceAssignedToOscControlPath(2, OscDeviceType.Sigma, 1);
                availability.DeviceUnassignedFromOscControlPath(1, OscDeviceType.Sigma, 1);
                Assert.Equal(new[] { 2, 3, 5, 4 }, offered);

                // Path 2 gives its Sigma back too, and path 1 takes one again.
                availability.DeviceUnassignedFromOscControlPath(2, OscDeviceType.Sigma, 1);
                availability.DeviceAssignedToOscControlPath(1, OscDeviceType.Sigma, 1);
                Assert.Equal(new[] { 1, 2, 3, 5, 4 }, offered);
            }
            finally
            {
                s_registered.SetValue(OscDevices.Instance, registeredBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}

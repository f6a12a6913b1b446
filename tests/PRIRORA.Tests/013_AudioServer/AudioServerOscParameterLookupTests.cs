using System;
using System.Reflection;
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
    /// The OSC parameter lookup (PartitionProvider) finds a function slot's parameter, legend and colour in its
    /// layout table (PackageHelper.cfg) by the device type's layout for the path regularity, and a parameter's
    /// function index back.
    /// </summary>
    public class AudioServerOscParameterLookupTests
    {
        [Fact]
        public void A_lisa_channel_slot_and_a_soundscape_parameter_are_found_in_the_layout_table()
        {
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            Type lookup = typeof(ConsoleOscIpAddressAssignerFunction).Assembly.GetType("AudioServer.PartitionProvider");
            var arguments = new object[] { OscDeviceType.Lisa, ParameterType.Real, 0, 1, AssignerRegularity.PerChan, null, null };

            object parameterId = lookup.GetMethod("CheckComponent", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);

            Assert.Same(LisaOscProtocol.SetChanPanReal, parameterId);
            Assert.Equal("Pan", arguments[5]);
            Assert.Equal(LedColourType.Purple, arguments[6]);
            Assert.Equal(0, lookup.GetMethod("SortVector").Invoke(null, new object[] { OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.Delay }));
            Assert.Equal(8, lookup.GetMethod("SortVector").Invoke(null, new object[] { OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.Spread }));
        }

        [Fact]
        public void A_parameter_without_a_travel_multiplier_gets_the_neutral_one_beside_a_stored_one()
        {
            Type lookup = typeof(ConsoleOscIpAddressAssignerFunction).Assembly.GetType("AudioServer.PartitionProvider");
            lookup.GetMethod("QuoteActivity", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.Delay, 4.0 });
            var arguments = new object[] { OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.Spread, null };

            object found = lookup.GetMethod("DisposeStream", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);

            Assert.False((bool)found);
            Assert.Equal(1.0, arguments[2]);
        }
    }
}

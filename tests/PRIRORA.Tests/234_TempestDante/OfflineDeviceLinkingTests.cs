using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.Tests.TempestDanteIODevice;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODeviceOfflineSetupImplementation
{
    [DeviceClassification("H234.OfflineUnit", true)]
    internal sealed class OfflineUnitDriver : TestUnitDriver
    {
        public OfflineUnitDriver(ushort indexOnHost) : base(DanteDevicesHost.Instance, indexOnHost) { }
    }

    internal sealed class OtherUnitDriver : TestUnitDriver
    {
        public OtherUnitDriver(ushort indexOnHost) : base(DanteDevicesHost.Instance, indexOnHost) { }
    }

    public class DeviceResolutionTests
    {
        [Fact]
        public void TheRecordedDeviceResolvesStronglyAndAnotherOfTheSameNameWeakly()
        {
            var recorded = new OfflineUnitDriver(1);
            var other = new OfflineUnitDriver(2);
            var data = new DeviceResolutionData(recorded);

            var own = data.ResolveDevice(recorded);
            Assert.Equal(ResolutionStrength.Strong, own.Strength);
            Assert.Equal(ResolutionFlags.Id | ResolutionFlags.Name, own.Flags);

            // Not yet integrated, both drivers carry the same placeholder name but their own ids.
            var byName = data.ResolveDevice(other);
            Assert.Equal(ResolutionStrength.Weak, byName.Strength);
            Assert.Equal(ResolutionFlags.Name, byName.Flags);
        }

        [Fact]
        public void EmptyResolutionDataResolvesNothing()
        {
            Assert.Equal(ResolutionStrength.None, DeviceResolutionData.Empty.ResolveDevice(new OfflineUnitDriver(3)).Strength);
            Assert.Equal(ResolutionStrength.Strong, new Resolution(ResolutionFlags.Id | ResolutionFlags.Name).Strength);
            Assert.Equal(ResolutionStrength.Weak, new Resolution(ResolutionFlags.Id).Strength);
        }

        [Fact]
        public void TheLinkingContractHoldsOnlyDevicesOfItsClassification()
        {
            var device = new OfflineUnitDriver(4);
            var contract = new DeviceLinkingContract(device.Classification);

            Assert.True(contract.DeviceIsContractuallyValid(new OfflineUnitDriver(5)));
            // The contract keeps the classification's name only.
            Assert.False(contract.DeviceClassification.IsDaisyChainable);
            Assert.False(contract.DeviceIsContractuallyValid(new OtherUnitDriver(6)));
        }
    }

    public class OfflineDeviceSettingsTests
    {
        private static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void ACollectionOfSettingsTravelsAsADataContract()
        {
            var settings = new OfflineDeviceSettings(new DeviceSettings { Classification = new Classification("H234.OfflineUnit"), Id = "id-1", Name = "Stage Left" }, false);
            var copy = RoundTrip(new OfflineDeviceSettingsCollection(new[] { settings }));

            var only = Assert.Single(copy);
            Assert.Equal("Stage Left", only.LinkedDeviceSettings.Name);
            Assert.Equal("id-1", only.LinkedDeviceSettings.Id);
            Assert.False(only.HasLinkedDeviceEverBeenBrowsed);
            Assert.Single(copy.Settings);
        }

        [Fact]
        public void SettingsStoredWithoutTheBrowsedFlagReadAsBrowsed()
        {
            var xml = RoundTripXml(new OfflineDeviceSettings(new DeviceSettings { Name = "Old" }, false));
            var withoutFlag = System.Text.RegularExpressions.Regex.Replace(xml, "<HasLinkedDeviceEverBeenBrowsed>false</HasLinkedDeviceEverBeenBrowsed>", "");
            Assert.NotEqual(xml, withoutFlag);

            var serializer = new DataContractSerializer(typeof(OfflineDeviceSettings));
            using (var reader = System.Xml.XmlReader.Create(new StringReader(withoutFlag)))
            {
                var read = (OfflineDeviceSettings)serializer.ReadObject(reader);
                Assert.True(read.HasLinkedDeviceEverBeenBrowsed);
            }
        }

        private static string RoundTripXml(OfflineDeviceSettings settings)
        {
            var serializer = new DataContractSerializer(typeof(OfflineDeviceSettings));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, settings);
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}

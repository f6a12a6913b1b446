using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.Remote;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODeviceRemote
{
    /// <summary>
    /// The Dante device query contract: what its answers carry over WCF, and which of its calls are
    /// one-way.
    /// </summary>
    public class DanteDeviceQueryTests
    {
        private static T OverTheWire<T>(T value)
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
        public void TheAnswersKeepTheirValuesAcrossTheWire()
        {
            var devices = OverTheWire(new[]
            {
                new DanteDeviceInfo("dev-1", "Stagebox", "SB32", 3, true),
                new DanteDeviceInfo("dev-2", "Wallplate", "WP4", 0, false),
            });
            var io = OverTheWire(new[] { new DanteIoInfo("Mic", 8, -1) });
            var parameter = OverTheWire(new[] { new DanteParameterInfo("Gain", "in/1/gain", true, false, DisplayAs.DisplayAsGain) }).Single();

            Assert.Equal(new[] { "dev-1|Stagebox|SB32|3|True", "dev-2|Wallplate|WP4|0|False" },
                devices.Select(d => string.Join("|", d.Id, d.Name, d.Classification, d.Index, d.IsOnline)));
            Assert.Equal("Mic|8|-1", string.Join("|", io[0].Name, io[0].NumInputs, io[0].NumOutputs));
            Assert.Equal("Gain|in/1/gain|True|False|DisplayAsGain",
                string.Join("|", parameter.Name, parameter.Address, parameter.IsEnabled, parameter.IsReadOnly, parameter.DisplayAs));
        }

        [Fact]
        public void DestroyingAndRetimingAnOfflineDeviceAreOneWayAndTheQueriesAnswer()
        {
            var contract = ContractDescription.GetContract(typeof(IDanteDeviceQueryService));

            var oneWay = contract.Operations.Where(o => o.IsOneWay && o.DeclaringContract == contract).Select(o => o.Name).OrderBy(n => n);

            Assert.Equal("DanteDeviceQueryService", contract.Name);
            Assert.Equal(new[] { "DestroyOfflineDevice", "SetOfflineDeviceSampleRate" }, oneWay);
            Assert.Contains(contract.Operations, o => o.Name == "GetParametersForIo" && !o.IsOneWay);
        }
    }
}

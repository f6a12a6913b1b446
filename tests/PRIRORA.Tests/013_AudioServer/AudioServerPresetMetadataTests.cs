using System.IO;
using PRIRORA.AudioServer.Presets;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    public class AudioServerPresetMetadataTests
    {
        [Fact]
        public void ArchiveOlderThan12GetsDefaultModelAndVariantOnLoad()
        {
            string file = Path.GetTempFileName();
            try
            {
                PresetMetadata.SerializeViaXmlSerializer(new PresetMetadata
                    { DataMajorVersion = 1, DataMinorVersion = 1, Model = Model.L500, DspHardwareVariant = 3 }, file);
                PresetMetadata old = PresetMetadata.DeserializeViaXmlSerializer(file);
                old.OnXmlDeserialization(null);
                Assert.Equal(Model.L100, old.Model);
                Assert.Equal(1, old.DspHardwareVariant);

                PresetMetadata.SerializeViaXmlSerializer(new PresetMetadata
                    { DataMajorVersion = 1, DataMinorVersion = 2, Model = Model.L500, DspHardwareVariant = 3 }, file);
                PresetMetadata newer = PresetMetadata.DeserializeViaXmlSerializer(file);
                newer.OnXmlDeserialization(null);
                Assert.Equal(Model.L500, newer.Model);
                Assert.Equal(3, newer.DspHardwareVariant);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

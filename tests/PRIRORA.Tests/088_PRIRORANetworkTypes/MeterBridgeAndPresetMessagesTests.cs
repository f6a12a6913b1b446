using System.Collections.Generic;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MeterBridgeConfig;
using ProtoBuf;
using Xunit;

namespace PRIRORA.Tests.NetworkTypes
{
    public class MeterBridgeAndPresetMessagesTests
    {
        [Fact]
        public void An_older_meter_bridge_configuration_turns_its_meter_slots_into_path_meter_slots()
        {
            var bay = BayConfig.GetDefault(1);
            bay.MeterSlots = new[] { new MeterSlotConfig { Row = 1, Column = 2, RowSpan = 1, ColumnSpan = 2, SourceRegularity = AssignerRegularity.PerAux, SourceRegular = 3 } };
            var config = new MeterBridgeConfiguration { Bays = new[] { bay } };

            config.UpdateForCurrentVersion();

            Assert.Null(bay.MeterSlots);
            var slot = Assert.IsType<PathMeterSlotConfig>(Assert.Single(bay.Slots));
            Assert.Equal(AssignerRegularity.PerAux, slot.SourceRegularity);
            Assert.Equal(3, slot.SourceRegular);
            Assert.Equal(MeterBridgeConfiguration.CurrentMajorVersion, config.MajorVersion);
        }

        [Fact]
        public void A_preset_command_round_trips_through_protobuf_with_its_command_argument()
        {
            var command = new PresetCmdAssignerArgs(default(PresetCommand), "Vox.chpre",
                new PresetCommandArg { DataType = PresetDataType.PathElem, PathSectionType = PresetUISection.Fader, PresetRegularity = AssignerRegularity.PerChan, PresetRegular = 4, FxRackRegulars = new List<int> { 2 } });

            PresetCmdAssignerArgs copy;
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, command);
                stream.Position = 0;
                copy = Serializer.Deserialize<PresetCmdAssignerArgs>(stream);
            }

            Assert.Equal("Vox.chpre", copy.PathArgument);
            Assert.Equal(PresetDataType.PathElem, copy.CommandArg.DataType);
            Assert.Equal(PresetUISection.Fader, copy.CommandArg.PathSectionType);
            Assert.Equal(AssignerRegularity.PerChan, copy.CommandArg.PresetRegularity);
            Assert.Equal(4, copy.CommandArg.PresetRegular);
            Assert.Equal(new[] { 2 }, copy.CommandArg.FxRackRegulars);
        }
    }
}

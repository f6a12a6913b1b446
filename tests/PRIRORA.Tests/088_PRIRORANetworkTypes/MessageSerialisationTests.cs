using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.FileAssignerArgs.Commands;
using PRIRORA.NetworkTypes.IODevice;
using ProtoBuf;
using Xunit;

namespace PRIRORA.Tests.NetworkTypes
{
    public class MessageSerialisationTests
    {
        private static T RoundTrip<T>(T message)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, message);
                stream.Position = 0;
                return Serializer.Deserialize<T>(stream);
            }
        }

        [Fact]
        public void A_batch_of_proxy_inputs_round_trips_through_protobuf_with_each_value_keeping_its_type()
        {
            var batch = new AssignerBatchSend(new List<AssignerBatchElem>
            {
                new SendProxyInputBatchElem { ControlHandle = 7, SequenceNo = 3, Value = new RealValueEventArgs(-12.5) },
                new SendProxyInputBatchElem { ControlHandle = 8, Value = new TextValueEventArgs("Vox 1") },
                new ReturnProxyDisplayBatchElem(9, EnumValueEventArgs<SampleRate>.GetEnumValueEventArgs(SampleRate.Rate96000)),
            });

            var copy = RoundTrip(batch).Batch;

            Assert.Equal(3, copy.Count);
            var first = Assert.IsType<SendProxyInputBatchElem>(copy[0]);
            Assert.Equal(7, first.ControlHandle);
            Assert.Equal(3, first.SequenceNo);
            Assert.Equal(-12.5, Assert.IsType<RealValueEventArgs>(first.Value).RealValue);
            Assert.Equal("Vox 1", Assert.IsType<TextValueEventArgs>(((SendProxyInputBatchElem)copy[1]).Value).TxtValue);
            var display = Assert.IsType<ReturnProxyDisplayBatchElem>(copy[2]);
            Assert.Equal(9, display.FunctionHandle);
            Assert.Equal(SampleRate.Rate96000, Assert.IsType<EnumValueEventArgs<SampleRate>>(display.Display).EnumValue);
        }

        [Fact]
        public void A_value_round_trips_through_the_DataContract_serializer_by_its_known_types()
        {
            var serializer = new DataContractSerializer(typeof(ValueEventArgs));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, new RealValueEventArgs(3.25));
                stream.Position = 0;
                var copy = serializer.ReadObject(stream);
                Assert.Equal(3.25, Assert.IsType<RealValueEventArgs>(copy).RealValue);
            }
        }

        [Fact]
        public void A_load_report_whose_compute_has_no_function_list_clones_with_the_list_left_unset()
        {
            var load = new LoadData { SampleCount = 10 };
            load.Computes.Add(new ComputeData { Compute = 1, ComputeName = "DSP1" });

            var copy = (LoadData)load.Clone();

            Assert.Equal("DSP1", copy.GetComputeData("DSP1").ComputeName);
            Assert.Null(copy.GetComputeData("DSP1").Funcs);
        }

        [Fact]
        public void A_dante_device_list_round_trips_through_the_DataContract_serializer_by_its_known_types()
        {
            var serializer = new DataContractSerializer(typeof(ValueEventArgs));
            var devices = new List<DanteDeviceInformation> { new DanteDeviceInformation(2, "Stagebox", new Classification("Stagebox")) };
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, new DanteDeviceListValueEventArgs(devices));
                stream.Position = 0;
                var copy = Assert.IsType<DanteDeviceListValueEventArgs>(serializer.ReadObject(stream));
                var device = Assert.Single(copy.DanteDeviceInformationValue);
                Assert.Equal(2, device.Index);
                Assert.Equal("Stagebox", device.Name);
                Assert.Equal("Stagebox", device.Classification.Name);
            }
        }

        [Fact]
        public void An_sdp_device_list_round_trips_through_the_DataContract_serializer_by_its_known_types()
        {
            var serializer = new DataContractSerializer(typeof(ValueEventArgs));
            var devices = new List<System.Tuple<int, SdpDeviceInformation>>
            {
                System.Tuple.Create(3, new SdpDeviceInformation("Stagebox", "", "239.1.2.3", "17", 8, 48000, "", "", ""))
            };
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, new SdpDeviceListValueEventArgs(devices));
                stream.Position = 0;
                var copy = Assert.IsType<SdpDeviceListValueEventArgs>(serializer.ReadObject(stream));
                var device = Assert.Single(copy.SdpDeviceInformationValue);
                Assert.Equal(3, device.Item1);
                Assert.Equal("Stagebox", device.Item2.Name);
                Assert.Equal(48000u, device.Item2.SessionSampleRate);
            }
        }

        [Fact]
        public void A_real_prepare_keeps_zero_thresholds_multiplier_skew_and_null_value_through_protobuf()
        {
            var copy = RoundTrip(new RealPrepareEventArgs { AccelerateBelow = 0, AccelerateAbove = 0, TravelMultiplier = 0, Skew = 0, NullValue = 0 });
            Assert.Equal(new[] { 0.0, 0.0, 0.0, 0.0, 0.0 },
                new[] { copy.AccelerateBelow, copy.AccelerateAbove, copy.TravelMultiplier, copy.Skew, copy.NullValue });
        }

        [Fact]
        public void A_confirmed_DrawEQ_node_stays_confirmed_through_protobuf()
        {
            var copy = RoundTrip(new DrawEQNodeInfo(-3.5, false));
            Assert.Equal(-3.5, copy.Gain);
            Assert.False(copy.Pending);
        }

        [Fact]
        public void A_settings_file_request_keeps_its_operation_path_and_client_through_protobuf()
        {
            var copy = RoundTrip(new FileOperationRequestValueEventArgs(new SettingsFileOperationRequest(FileOperation.Load, "shows/Main", "Surface1")));
            var request = Assert.IsType<SettingsFileOperationRequest>(copy.Request);
            Assert.Equal(FileOperation.Load, request.SettingsFileOperation);
            Assert.Equal("shows/Main", request.OperationFilePath);
            Assert.Equal("Surface1", request.ClientRegistryName);
        }

        [Fact]
        public void A_path_presets_filters_value_stored_with_a_show_is_a_known_type()
        {
            var serializer = new DataContractSerializer(typeof(ValueEventArgs));
            var store = new Dictionary<PresetUISection, bool> { { PresetUISection.Fader, true } };
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, new PresetPathFiltersValueEventArgs(store, new Dictionary<PresetUISection, bool>()));
                stream.Position = 0;
                var copy = Assert.IsType<PresetPathFiltersValueEventArgs>(serializer.ReadObject(stream));
                Assert.True(copy.PresetPathStoreFilters[PresetUISection.Fader]);
            }
        }

        [Fact]
        public void Every_subtype_listed_on_ValueEventArgs_is_a_known_type_with_a_distinct_wire_tag()
        {
            var includes = typeof(ValueEventArgs).GetCustomAttributes(typeof(ProtoIncludeAttribute), false).Cast<ProtoIncludeAttribute>().ToList();
            Assert.Equal(includes.Count, includes.Select(i => i.Tag).Distinct().Count());
            var known = new HashSet<System.Type>(ValueEventArgs.GetKnownTypes());
            Assert.All(includes, i => Assert.Contains(i.KnownType, known));
        }

        [Fact]
        public void Reading_a_plugin_with_hidden_multi_mono_legs_leaves_other_plugins_without_legs()
        {
            var withLegs = new PRIRORA.NetworkTypes.LogitonixAssignerArgs.PluginInformation(AssignerRegularity.PerChan, 1, "Vox", "uuid-1", 2, 3, new List<int> { 5, 6 });

            var copy = RoundTrip(withLegs);

            Assert.Equal(new[] { 5, 6 }, copy.HiddenMultiMonoLegs);
            Assert.Empty(new PRIRORA.NetworkTypes.LogitonixAssignerArgs.PluginInformation(AssignerRegularity.PerChan, 2, "Gtr", "uuid-2", 4, 5).HiddenMultiMonoLegs);
            Assert.Empty(new PRIRORA.NetworkTypes.LogitonixAssignerArgs.PluginInformation().HiddenMultiMonoLegs);
        }
    }
}

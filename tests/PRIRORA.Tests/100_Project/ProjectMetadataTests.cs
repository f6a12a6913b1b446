using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using Xunit;

namespace PRIRORA.Tests.ProjectLib
{
    public class ProjectMetadataTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "100-meta-" + Guid.NewGuid().ToString("N"));

        public ProjectMetadataTests() => Directory.CreateDirectory(root);

        public void Dispose() => Directory.Delete(root, true);

        [Fact]
        public void MetadataSavedAsInfoXmlLoadsBackWithItsClients()
        {
            var metadata = new ProjectMetadata(Model.L500, SampleRate.Rate96000)
            {
                SavedClients = new List<ProxyClientDetails>
                {
                    new ProxyClientDetails(ComponentType.FrontPanel, "desk", "10.0.0.2", "Group1", 1, true) { TagName = "LocalFrontPanel1" }
                }
            };
            var saved = new XmlMetadataWrapper { Metadata = metadata };
            var loaded = new XmlMetadataWrapper();

            ((IPerformsFileSystemOperations)saved).SaveToFileSystem(root);
            ((IPerformsFileSystemOperations)loaded).LoadFromFileSystem(root);

            Assert.True(loaded.ExistsInDir(root));
            Assert.True(File.Exists(Path.Combine(root, "Info.xml")));
            Assert.Equal(Model.L500, loaded.GetMetadata().SystemModel);
            Assert.Equal(metadata.SystemInfoStr, loaded.GetMetadata().SystemInfoStr);
            Assert.StartsWith("Model: ", metadata.SystemInfoStr);
            Assert.Equal("LocalFrontPanel1", loaded.GetMetadata().SavedClients.Single().TagName);
        }

        [Fact]
        public void TheShowsClientsFileIsWrittenByTheBinaryFormatterAndReadBack()
        {
            var saved = new LegacyProjectMetadataWrapper { Metadata = new ProjectInfo(root) };
            var loaded = new LegacyProjectMetadataWrapper();

            ((IPerformsFileSystemOperations)saved).SaveToFileSystem(root);
            Assert.True(File.Exists(Path.Combine(root, "Clients.dat")));
            ((IPerformsFileSystemOperations)loaded).LoadFromFileSystem(root);

            Assert.NotNull(loaded.Metadata);
        }

#pragma warning disable 618
        [Fact]
        public void AClientsFileWithClientsAndHardwareLoadsBack()
        {
            var info = new ProjectInfo(root)
            {
                Clients = new List<ClientInfo> { new ClientInfo("00:11", "desk", ProjectClientType.FrontPanel) },
                Hardware = new PRIRORA.RalneRen.HardwareConfiguration
                {
                    Version = 2,
                    Model = Model.L500,
                    Tiles = new[] { new PRIRORA.RalneRen.Tile { Name = "Fader", Row = 1 } },
                    Screens = new[] { new PRIRORA.RalneRen.Screen { Column = 2 } },
                    DSP = new PRIRORA.RalneRen.DSP { NumFaders = 8 }
                }
            };
            info.ProxyClients.Add(new ProxyClientDetails(ComponentType.AudioServer, "rack", "10.0.0.9", "Group1", 2, false) { TagName = "LocalAudioServer1" });
            var loaded = new LegacyProjectMetadataWrapper();

            ((IPerformsFileSystemOperations)new LegacyProjectMetadataWrapper { Metadata = info }).SaveToFileSystem(root);
            ((IPerformsFileSystemOperations)loaded).LoadFromFileSystem(root);

            Assert.Equal("desk", loaded.Metadata.Clients.Single().ClientName);
            Assert.Equal("LocalAudioServer1", loaded.Metadata.ProxyClients.Single().TagName);
            Assert.Equal("Fader", loaded.Metadata.Hardware.Tiles.Single().Name);
            Assert.Equal(8, loaded.Metadata.Hardware.DSP.NumFaders);
        }
#pragma warning restore 618

        [Fact]
        public void AClientsFileHoldingAnotherTypeIsRefused()
        {
            using (var file = File.Create(Path.Combine(root, "Clients.dat")))
            {
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(file, new System.Collections.Hashtable { { "name", "desk" } });
            }

            Assert.Throws<System.Runtime.Serialization.SerializationException>(
                () => ((IPerformsFileSystemOperations)new LegacyProjectMetadataWrapper()).LoadFromFileSystem(root));
        }

        [Fact]
        public void AMetadataWrapperNotYetLoadedShowsAsEmptyText()
        {
            Assert.Equal(string.Empty, new LegacyProjectMetadataWrapper().ToString());
            Assert.Equal(string.Empty, new XmlMetadataWrapper().ToString());
        }

        [Fact]
        public void CommandDataNamesItsTargetClientsAsParticipants()
        {
            var data = new ServerCommandData();
            data.TargetClientDetails.Add(new ProxyClientDetails(ComponentType.AudioServer, "rack", "10.0.0.9", "Group1", 2, false));

            var participant = data.GetParticipantData().Single();

            Assert.Equal(ComponentType.AudioServer, participant.AppComponentType);
            Assert.Equal(2, participant.Index);
            Assert.Equal("10.0.0.9", participant.IpAddress);
            Assert.Equal("Group1", participant.NetworkGroupName);
            Assert.Equal("rack", participant.MachineName);
        }

        [Fact]
        public void ACopyOfASystemTemplateIsStillASystemTemplate()
        {
            var template = new ProjectInfo(Path.Combine(root, "template")) { IsSystemTemplate = true };

            var copy = new ProjectInfo(template);

            Assert.True(copy.IsSystemTemplate);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.ProjectLib
{
    /// <summary>
    /// A project client: the server saves its items through their registered serializers and
    /// loads the saved bytes back into them.
    /// </summary>
    public class ClientTests
    {
        [DataContract]
        public class TextMemento : ProjectMemento
        {
            [DataMember]
            public string Text;
        }

        private class TextItem : IProjectItem
        {
            private readonly string name;
            public string Text;
            public bool Unsaved;

            public TextItem(string name) { this.name = name; }
            public string Name() => name;
            public string FileName() => name + ".dat";
            public int DataMajorVersion() => 1;
            public int DataMinorVersion() => 0;
            public bool UnsavedData() => Unsaved;
            public void ClearUnsavedDataFlag() => Unsaved = false;
            public void Save(out ProjectItemMemento itemMemento) =>
                itemMemento = new ProjectItemMemento(new TextMemento { Text = Text }, name, FileName(), 1, 0, Unsaved);
            public void Load(ProjectItemMemento itemMemento) => Text = ((TextMemento)itemMemento.Memento).Text;
            public void WaitForLoadCompletion() { }
            public void Clear() => Text = null;
            public void SafeShutdown() { }
            public void WaitForSafeShutdownCompletion() { }
            public bool CheckValidDataVersion(int dataMajorVer) => dataMajorVer <= 1;
        }

        private static IProjectClient ReadyClient(params TextItem[] items)
        {
            var client = new global::PRIRORA.ProjectLib.Client(ComponentType.FrontPanel, "Test", 1, 1);
            client.SetAllowedLoadOrderedProjectItemNames(items.Select(i => i.Name()).Reverse().ToList());
            foreach (var item in items)
            {
                client.AddProjectItem(item, MementoSerializationScheme.DataContractLz4);
                client.AddDataContractLz4Serialization(item, new List<Type> { typeof(TextMemento) });
            }
            client.SetReadyForLoadOrSave();
            return client;
        }

        [Fact]
        public void SavedItemLoadsBackIntoTheClient()
        {
            var item = new TextItem("Mix") { Text = "scene 1" };
            var client = ReadyClient(item);

            client.NotifyCommandModeChange(CommandMode.BusySaving);
            byte[] data = client.SaveProjectItem("Mix", SaveRequestDataMode.SaveData);
            client.NotifyCommandModeChange(CommandMode.Idle);

            item.Text = "changed";
            client.NotifyCommandModeChange(CommandMode.BusyLoadingOrClearing);
            client.LoadProjectItem("Mix", data);

            Assert.Equal("scene 1", item.Text);
        }

        [Fact]
        public void ChangedDataSaveSkipsSavedItemsAndClearsTheFlag()
        {
            var item = new TextItem("Mix") { Text = "scene 1", Unsaved = true };
            var client = ReadyClient(item);
            client.NotifyCommandModeChange(CommandMode.BusySaving);

            Assert.NotNull(client.SaveProjectItem("Mix", SaveRequestDataMode.SaveOnlyChangedData));
            Assert.False(item.Unsaved);
            Assert.Null(client.SaveProjectItem("Mix", SaveRequestDataMode.SaveOnlyChangedData));
        }

        [Fact]
        public void ItemsFollowTheLoadOrderAndReportTheirStatus()
        {
            var client = ReadyClient(new TextItem("AA"), new TextItem("BB") { Unsaved = true });

            Assert.Equal(new[] { "BB", "AA" }, client.GetPermanentProjectItemsNames());
            var status = client.GetAllProjectItemsStatus(false).ToList();
            Assert.Equal(ModificationStatus.Unsaved, status.Single(s => s.ItemName == "BB").ModStatus);
            Assert.Equal(ModificationStatus.None, status.Single(s => s.ItemName == "AA").ModStatus);
        }

        [Fact]
        public void IndexedItemAddedAtRunTimeIsListedAndSavedAndLoadedBack()
        {
            var parent = new TextItem("Test#");
            var server = new global::PRIRORA.ProjectLib.Client(ComponentType.FrontPanel, "Test", 1, 1);
            server.SetAllowedLoadOrderedProjectItemNames(new List<string> { "Test#" });
            server.AddProjectItem(parent, MementoSerializationScheme.DataContractLz4);
            server.SetIndexedItemDefaultSerializationScheme(parent, MementoSerializationScheme.DataContractLz4);
            server.AddIndexedItemDataContractLz4Serialization(parent, new List<Type> { typeof(TextMemento) });
            server.SetReadyForLoadOrSave();
            IProjectClient client = server;
            var child = new TextItem("Test#3") { Text = "cue 3" };

            server.RequestAddIndexedProjectItem(child);
            var pending = client.GetAllProjectItemsStatus(true).ToList();
            var merged = client.GetAllProjectItemsStatus(false).ToList();

            Assert.Equal(ModificationStatus.Added, pending.Single(s => s.ItemName == "Test#3").ModStatus);
            Assert.Equal(ProjectItemType.TemporaryIndexed, merged.Single(s => s.ItemName == "Test#3").ItemType);
            client.NotifyCommandModeChange(CommandMode.BusySaving);
            byte[] data = client.SaveProjectItem("Test#3", SaveRequestDataMode.SaveData);
            child.Text = "changed";
            client.NotifyCommandModeChange(CommandMode.BusyLoadingOrClearing);
            client.LoadProjectItem("Test#3", data);
            Assert.Equal("cue 3", child.Text);
        }

        [Fact]
        public void IndexedItemRemovedAndAddedAgainIsListedOnceAndLoadsIntoTheNewItem()
        {
            var parent = new TextItem("Test#");
            var server = new global::PRIRORA.ProjectLib.Client(ComponentType.FrontPanel, "Test", 1, 1);
            server.SetAllowedLoadOrderedProjectItemNames(new List<string> { "Test#" });
            server.AddProjectItem(parent, MementoSerializationScheme.DataContractLz4);
            server.SetIndexedItemDefaultSerializationScheme(parent, MementoSerializationScheme.DataContractLz4);
            server.AddIndexedItemDataContractLz4Serialization(parent, new List<Type> { typeof(TextMemento) });
            server.SetReadyForLoadOrSave();
            IProjectClient client = server;
            var first = new TextItem("Test#3") { Text = "old cue" };
            var second = new TextItem("Test#3") { Text = "cue 3" };
            server.RequestAddIndexedProjectItem(first);
            client.GetAllProjectItemsStatus(true);

            server.RequestRemoveIndexedProjectItem(first);
            server.RequestAddIndexedProjectItem(second);
            client.GetAllProjectItemsStatus(true);

            Assert.Single(client.GetAllProjectItemsStatus(false).Where(s => s.ItemName == "Test#3"));
            client.NotifyCommandModeChange(CommandMode.BusySaving);
            byte[] data = client.SaveProjectItem("Test#3", SaveRequestDataMode.SaveData);
            second.Text = "changed";
            client.NotifyCommandModeChange(CommandMode.BusyLoadingOrClearing);
            client.LoadProjectItem("Test#3", data);
            Assert.Equal("cue 3", second.Text);
        }
    }
}

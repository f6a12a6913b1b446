using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.ComponentModel.Composition.Hosting;
using PRIRORA.AudioServer.IO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    public class AudioServerProjectItemTests
    {
        private sealed class TestProjectItem : ProjectItem
        {
            protected override int CurrentMajorVersion => 1;
            protected override int CurrentMinorVersion => 0;
            protected override ProjectMemento BuildMemento() => null;
            protected override void ApplyMemento(ProjectMemento memento) { }
            public override bool IsOnMementoApplyingThread => true;
            public override Type ProjectMementoType => typeof(ProjectMemento);
        }

        [Export(typeof(GlobalController)), PartCreationPolicy(CreationPolicy.Shared)]
        public sealed class SnapshotableController : GlobalController, ISnapshotable
        {
            public bool DataChanged { get; set; }
            public int Clears { get; private set; }
            public void ResetDataChanged() => DataChanged = false;
            public void ClearSnapshotableData() => Clears++;
        }

        [Export(typeof(GlobalController)), PartCreationPolicy(CreationPolicy.Shared)]
        public sealed class PlainController : GlobalController
        {
        }

        private static IProjectItem Compose(CompositionContainer container)
        {
            var item = new TestProjectItem();
            container.ComposeParts(item);
            return item;
        }

        private static CompositionContainer Container() =>
            new CompositionContainer(new TypeCatalog(typeof(GlobalController.Importer), typeof(SnapshotableController), typeof(PlainController)));

        /// <summary>
        /// The I/O configuration is unsaved while a snapshotable controller's data changed, and saved
        /// once the project clears the flag.
        /// </summary>
        [Fact]
        public void TheIOConfigurationIsUnsavedUntilTheFlagIsCleared()
        {
            using (var container = Container())
            {
                var item = Compose(container);
                var controller = container.GetExportedValues<GlobalController>().OfType<SnapshotableController>().Single();
                Assert.False(item.UnsavedData());

                controller.DataChanged = true;
                Assert.True(item.UnsavedData());

                item.ClearUnsavedDataFlag();
                Assert.False(item.UnsavedData());
            }
        }

        /// <summary>
        /// Clearing the project clears the data of every snapshotable controller.
        /// </summary>
        [Fact]
        public void ClearingTheProjectClearsTheSnapshotableControllers()
        {
            using (var container = Container())
            {
                var item = Compose(container);

                item.Clear();

                Assert.Equal(1, container.GetExportedValues<GlobalController>().OfType<SnapshotableController>().Single().Clears);
            }
        }
    }
}

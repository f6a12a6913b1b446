using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using Xunit;
using static PRIRORA.Tests.BulkIO.BulkIOFixture;

namespace PRIRORA.Tests.BulkIO.GenericControl
{
    /// <summary>
    /// The generic control's MADI port processor as the composition joins it: the shared export
    /// hands every main DSP core port, one port after the other, to each exported port controls
    /// component.
    /// </summary>
    public class BulkIOGenericControlTests
    {
        [Export(typeof(IControlsMadiPorts))]
        public sealed class FirstControls : IControlsMadiPorts
        {
            public static readonly List<string> Seen = new List<string>();

            public void ProcessPort(MainDspCorePrimaryMadiPortDriver primaryMadiPortDriver)
            {
                Seen.Add("first " + primaryMadiPortDriver.GlobalIndex);
            }
        }

        [Export(typeof(IControlsMadiPorts))]
        public sealed class SecondControls : IControlsMadiPorts
        {
            public void ProcessPort(MainDspCorePrimaryMadiPortDriver primaryMadiPortDriver)
            {
                FirstControls.Seen.Add("second " + primaryMadiPortDriver.GlobalIndex);
            }
        }

        [Fact]
        public void EveryPortIsHandedToEachPortControlsComponentInTurn()
        {
            Type processorContract = typeof(IControlsMadiPorts).Assembly.GetType("BulkIO.GenericControl.IPortsProcessor");
            Type processorType = typeof(IControlsMadiPorts).Assembly.GetType("BulkIO.GenericControl.MadiPortProcessor");
            var catalog = new AggregateCatalog(new TypeCatalog(processorType),
                new TypeCatalog(typeof(FirstControls), typeof(SecondControls)));
            using (var container = new CompositionContainer(catalog))
            {
                var import = new ContractBasedImportDefinition(AttributedModelServices.GetContractName(processorContract),
                    null, null, ImportCardinality.ExactlyOne, false, false, CreationPolicy.Any);
                object processor = container.GetExports(import).Single().Value;
                MainDspCorePrimaryMadiPortDriver[] ports = { Port(1, 1), Port(1, 2) };
                FirstControls.Seen.Clear();

                processorContract.GetMethod("ProcessPorts").Invoke(processor, new object[] { ports });

                string[] portOrder = FirstControls.Seen.Select(seen => seen.Split(' ')[1]).ToArray();
                Assert.Equal(new[] { ports[0], ports[0], ports[1], ports[1] }.Select(port => port.GlobalIndex.ToString()), portOrder);
                Assert.Equal(new[] { "first", "second" }, FirstControls.Seen.Take(2).Select(seen => seen.Split(' ')[0]).OrderBy(name => name));
            }
        }

        [Export(typeof(IControlsIndexedDevice))]
        public sealed class FirstDeviceControls : IControlsIndexedDevice
        {
            public static readonly List<string> Seen = new List<string>();

            public void ProcessDeviceIndexOnPort(PrimaryMadiPortDriver primaryMadiPortDriver, PRIRORA.IODevice.DeviceCollection deviceCollection, int deviceIndex)
            {
                Assert.Same(((MainDspCorePrimaryMadiPortDriver)primaryMadiPortDriver).DevicesHost.HostedDevices, deviceCollection);
                Seen.Add(primaryMadiPortDriver.GlobalIndex + ":" + deviceIndex);
            }
        }

        [Export(typeof(IControlsIndexedDevice))]
        public sealed class SecondDeviceControls : IControlsIndexedDevice
        {
            public void ProcessDeviceIndexOnPort(PrimaryMadiPortDriver primaryMadiPortDriver, PRIRORA.IODevice.DeviceCollection deviceCollection, int deviceIndex)
            {
                FirstDeviceControls.Seen.Add(primaryMadiPortDriver.GlobalIndex + ":" + deviceIndex);
            }
        }

        [Theory]
        [InlineData("ToolbarLayout", "FormScope", "RemoveDockingPane")]
        [InlineData("ActivityResolver", "SelectionSerializer", "OrderNode")]
        public void BothDeviceIndicesOfEveryPortAreHandedToEachIndexedDeviceControlsComponent(string contract, string processor, string method)
        {
            Type processorContract = typeof(IControlsMadiPorts).Assembly.GetType("BulkIO.GenericControl." + contract);
            Type processorType = typeof(IControlsMadiPorts).Assembly.GetType("BulkIO.GenericControl." + processor);
            var catalog = new AggregateCatalog(new TypeCatalog(processorType),
                new TypeCatalog(typeof(FirstDeviceControls), typeof(SecondDeviceControls)));
            using (var container = new CompositionContainer(catalog))
            {
                var import = new ContractBasedImportDefinition(AttributedModelServices.GetContractName(processorContract),
                    null, null, ImportCardinality.ExactlyOne, false, false, CreationPolicy.Any);
                object exported = container.GetExports(import).Single().Value;
                MainDspCorePrimaryMadiPortDriver[] ports = { Port(1, 1), Port(1, 2) };
                FirstDeviceControls.Seen.Clear();

                processorContract.GetMethod(method).Invoke(exported, new object[] { ports });

                Assert.Equal(ports.SelectMany(port => new[] { port.GlobalIndex + ":0", port.GlobalIndex + ":0", port.GlobalIndex + ":1", port.GlobalIndex + ":1" }),
                    FirstDeviceControls.Seen);
            }
        }
    }
}

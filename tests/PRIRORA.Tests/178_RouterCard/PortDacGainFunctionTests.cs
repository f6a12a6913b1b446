using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl.Functions;
using PRIRORA.Tests.LocalIOGenericControl;
using Xunit;
using static PRIRORA.Tests.BulkIO.BulkIOFixture;

namespace PRIRORA.Tests.RouterCard.GenericControl
{
    /// <summary>
    /// The DAC gain of a rack on a MADI port as the program joins it: BulkIO's indexed device processor,
    /// composed with the function's export, makes a "PortDacGain" function for each device index on
    /// port 2.1 of BulkIO's fixture, which follows the ML O.32 rack that appears on it.
    /// </summary>
    [Collection("BulkIO")]
    public class PortDacGainFunctionTests
    {
        /// <summary>Gain word of the first DAC of the rack's first card (its card block from word 30).</summary>
        private const int FirstDacGainWord = 30 + 18;

        private static void RackWrites(ushort headerId, int address, params ushort[] words)
        {
            var stamped = words.Select(word => ((uint)word << 16) | headerId).ToArray();
            TestRackHost.OnAConsole(() => DspCard.GetIOMemoryController(42).UpdateMemory(0, address, stamped.Length, stamped));
        }

        /// <summary>
        /// The indexed device processor composed with the function's export, handed port 2.1 once (the
        /// functions it makes stay with the assigner).
        /// </summary>
        private static readonly Lazy<MainDspCorePrimaryMadiPortDriver> ProcessedPort = new Lazy<MainDspCorePrimaryMadiPortDriver>(() =>
        {
            var port = Port(2, 1);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(PRIRORA.Tests.LiveStageBox.LiveStageBoxTests).TypeHandle);
            Type processorContract = typeof(IControlsIndexedDevice).Assembly.GetType("BulkIO.GenericControl.IPortsProcessor");
            Type processorType = typeof(IControlsIndexedDevice).Assembly.GetType("BulkIO.GenericControl.IndexedDeviceProcessor");
            Type functionExport = typeof(MultiDacGainFunction).Assembly.GetType("PRIRORA.RouterCard.GenericControl.Functions.PortDacGainFunction+Host");
            using (var container = new CompositionContainer(new TypeCatalog(processorType, functionExport)))
            {
                var import = new ContractBasedImportDefinition(AttributedModelServices.GetContractName(processorContract),
                    null, null, ImportCardinality.ExactlyOne, false, false, CreationPolicy.Any);
                object processor = container.GetExports(import).Single().Value;
                processorContract.GetMethod("ProcessPorts").Invoke(processor, new object[] { new[] { port } });
            }
            return port;
        });

        /// <summary>Assigns a control to the gain of the first device on the processed port.</summary>
        private static EventAssignerControl GainOfFirstDevice(MainDspCorePrimaryMadiPortDriver port, List<ValueEventArgs> displayed)
        {
            port.GetAssignerFunctionArguments(out var regularity, out var regular, out var index);
            var control = new EventAssignerControl("PortDacGainFunctionTests.Gain" + Guid.NewGuid(), AssignerRegularity.PerConsole, 0, 0);
            control.DisplayChanged += (s, e) => displayed.Add(e);
            Assigner.TheAssigner.AssignById(control, new FunctionId("PortDacGain1", regularity, regular, index));
            return control;
        }

        private static IHostsRouterCard RackAppears(MainDspCorePrimaryMadiPortDriver port, ushort headerId)
        {
            TestRackHost.OnAConsole(() => LockListener.SignalLockUpdateHandler.ProcessStatusReportedByHardware(2, true, RedundancyRank.Main));
            RackWrites(headerId, 0, TestRackHost.Image(17, 17));
            return Assert.IsAssignableFrom<IHostsRouterCard>(port.DevicesHost.HostedDevices.Single());
        }

        private static void RackLeaves(MainDspCorePrimaryMadiPortDriver port)
        {
            DspCard.GetIOMemoryController(42).UpdateMemory(0, 0, 830, new uint[830]);
            LockListener.SignalLockUpdateHandler.ProcessStatusReportedByHardware(2, false, RedundancyRank.Main);
            Devices.ClearAllDevices(port.GlobalIndex, DeviceCollection.RemovalPolicy.Force);
        }

        [Fact]
        public void The_gain_of_the_first_device_on_a_port_sets_every_DAC_of_its_rack()
        {
            object viewerBefore = InternalIOBootstrapTests.ProgramSettings();
            var port = ProcessedPort.Value;
            var displayed = new List<ValueEventArgs>();
            try
            {
                var control = GainOfFirstDevice(port, displayed);
                var rack = RackAppears(port, RackController.IngressEgressHeaderId);
                Assert.Equal(32, rack.RouterCard.Dacs().Count());

                control.Send(new RealValueEventArgs(-6.0));

                Assert.All(rack.RouterCard.Dacs(), dac => Assert.Equal(-6.0, dac.Settings.Gain, 1));
            }
            finally
            {
                RackLeaves(port);
                InternalIOBootstrapTests.ViewerField.SetValue(null, viewerBefore);
            }
        }

        [Fact]
        public void A_rack_the_host_only_monitors_shows_its_DAC_gain_and_takes_none_from_the_control()
        {
            object viewerBefore = InternalIOBootstrapTests.ProgramSettings();
            var port = ProcessedPort.Value;
            var displayed = new List<ValueEventArgs>();
            try
            {
                var control = GainOfFirstDevice(port, displayed);
                var rack = RackAppears(port, RackController.EgressHeaderId);

                control.Send(new RealValueEventArgs(-3.0));
                Assert.All(rack.RouterCard.Dacs(), dac => Assert.NotEqual(-3.0, dac.Settings.Gain, 1));

                // The rack reports -6 dB on its first DAC.
                RackWrites(RackController.EgressHeaderId, FirstDacGainWord, 409);
                Assert.Equal(-6.0, ((RealValueEventArgs)displayed.Last()).RealValue, 1);
            }
            finally
            {
                RackLeaves(port);
                InternalIOBootstrapTests.ViewerField.SetValue(null, viewerBefore);
            }
        }
    }
}

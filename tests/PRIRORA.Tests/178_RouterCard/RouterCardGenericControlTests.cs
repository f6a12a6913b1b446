using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl;
using PRIRORA.Tests.RouterCard;
using Xunit;
using static PRIRORA.Tests.BulkIO.BulkIOFixture;

namespace PRIRORA.Tests.RouterCard.GenericControl
{
    /// <summary>
    /// The router card's ADC gain slots as the program joins them: BulkIO's MADI port processor hands
    /// port 2.1 to the exports of RouterCard.GenericControl, and the slots of the first device on the
    /// port follow the ADC inputs of the I/O cards that the rack's router card carries.
    /// </summary>
    [Collection("BulkIO")]
    public class RouterCardGenericControlTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static void RackWrites(ushort[] words)
        {
            var stamped = words.Select(word => ((uint)word << 16) | RackController.IngressEgressHeaderId).ToArray();
            TestRackHost.OnAConsole(() => DspCard.GetIOMemoryController(42).UpdateMemory(0, 0, stamped.Length, stamped));
        }

        [Fact]
        public void The_gain_slots_of_a_port_follow_the_ADC_inputs_of_the_rack_on_it()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            }
            // The live stage box drivers and the services they take, as their own tests join them.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(PRIRORA.Tests.LiveStageBox.LiveStageBoxTests).TypeHandle);
            var port = Port(2, 1);
            Type processorContract = typeof(IControlsMadiPorts).Assembly.GetType("BulkIO.GenericControl.IPortsProcessor");
            Type processorType = typeof(IControlsMadiPorts).Assembly.GetType("BulkIO.GenericControl.MadiPortProcessor");
            var catalog = new AggregateCatalog(new TypeCatalog(processorType), new AssemblyCatalog(typeof(AdcParametersControlSlot).Assembly));
            using (var container = new CompositionContainer(catalog))
            {
                var import = new ContractBasedImportDefinition(AttributedModelServices.GetContractName(processorContract),
                    null, null, ImportCardinality.ExactlyOne, false, false, CreationPolicy.Any);
                object processor = container.GetExports(import).Single().Value;
                processorContract.GetMethod("ProcessPorts").Invoke(processor, new object[] { new[] { port } });
            }

            port.GetAssignerFunctionArguments(out var regularity, out var regular, out var index);
            var prepared = new List<RealPrepareEventArgs>();
            var control = new EventAssignerControl("RouterCardGenericControlTests.Gain", AssignerRegularity.PerConsole, 0, 0);
            control.PrepareChanged += (s, e) => prepared.Add((RealPrepareEventArgs)e);
            Assigner.TheAssigner.AssignById(control, new FunctionId("AdcGain1", regularity, regular, index));
            Assert.Equal(0.1, prepared.Last().ScaledMax);

            try
            {
                TestRackHost.OnAConsole(() => LockListener.SignalLockUpdateHandler.ProcessStatusReportedByHardware(2, true, RedundancyRank.Main));
                RackWrites(TestRackHost.Image(18, 18));
                var rack = Assert.IsAssignableFrom<IHostsRouterCard>(port.DevicesHost.HostedDevices.Single());
                CardInput adc = rack.RouterCard.HostedIOCards[0].Adcs.First();
                double offset = adc.GainOffsetParameter.FormattedValue;
                Assert.Equal(adc.GainParameter.UpperLimitDecibels + offset, prepared.Last().ScaledMax);
                Assert.Equal(adc.GainParameter.LowerLimitDecibels + offset, prepared.Last().ScaledMin);
            }
            finally
            {
                DspCard.GetIOMemoryController(42).UpdateMemory(0, 0, 830, new uint[830]);
                LockListener.SignalLockUpdateHandler.ProcessStatusReportedByHardware(2, false, RedundancyRank.Main);
                Devices.ClearAllDevices(port.GlobalIndex, DeviceCollection.RemovalPolicy.Force);
            }
            Assert.Equal(0.1, prepared.Last().ScaledMax);
        }
    }
}

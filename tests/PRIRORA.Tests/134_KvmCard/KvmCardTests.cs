using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.FtdiComms;
using PRIRORA.KvmCard;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.Tests.RoutingEngine;
using Xunit;
using Card = PRIRORA.KvmCard.KvmCard;
using static PRIRORA.Tests.KvmCard.KvmCardBed;

namespace PRIRORA.Tests.KvmCard
{
    [Collection("Routing engine")]
    public class KvmCardTests
    {
        [Fact]
        public void ADeviceIsTakenForACardOnlyWhenItAnswersWithTheKvmHardwareId()
        {
            var other = new CardDevice("KVM-134-OTHER", 0x1234);
            var connection = new Connection("KVM-134-OTHER", new FtdiCommsDriver());
            Assert.True(connection.Open());

            Assert.False((bool)Call(typeof(Card), "StartKvmCard", connection));

            // It is asked who it is, and not initialised.
            Assert.Equal(new byte[] { 1 }, other.Since(0).Select(f => f.Item1).ToArray());
            connection.Close();
        }

        [Fact]
        public void AFoundCardAsksForItsStateFlashesItsLedAndIsReportedToTheServer()
        {
            Start();

            var opening = Device.Since(0).Select(f => f.Item1).Where(c => c != 0).Take(7).ToArray();
            Assert.Equal(new byte[] { 1, 5, 2, 3, 30, 29, 31 }, opening);
            WaitFor(() => Device.All(27).Count >= 2);
            Assert.Equal(new byte[] { 0 }, Device.All(27)[0].Item2);
            Assert.Equal(new byte[] { 1 }, Device.All(27)[1].Item2);

            // The server made one proxy for it and built its GPI I/O.
            Assert.Equal(Serial, CreatedProxies.Single().Serial);
            Assert.Contains(CreatedProxies.Single(), KvmCardProxyManager.Instance.KvmCardProxies);
        }

        [Fact]
        public void ACardTheServerKnowsGetsNoSecondProxy()
        {
            Start();
            int proxies = KvmCardProxyManager.Instance.KvmCardProxies.Count();

            // The card reported again, as after a reconnect, and the serial of the virtual card
            // that the server holds off a console.
            Call(KvmCardProxyManager.Instance, "OnKvmCardInformationInput", new KvmCardListValueEventArgs
            {
                KvmCardList = new List<KvmCardValueEventArgs> { new KvmCardValueEventArgs(Serial, 0), new KvmCardValueEventArgs("ffff", 0) }
            });

            Assert.Single(CreatedProxies);
            Assert.Equal(proxies, KvmCardProxyManager.Instance.KvmCardProxies.Count());
        }

        [Fact]
        public void AGpiOfTheCardRoutedToOneOfItsGposSwitchesItOnTheCardAndClearingTheGposOpensIt()
        {
            Start();
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(Pin(GpioSubHost, 1, 2), Pin(GpioSubHost, 2, 12)));
            int from = Device.Count;

            // GPI 2 (bank 0, bit 1) closes: the server's inputs driver raises its edge, the routed
            // GPO 12 closes, and the outputs driver sends the card bank 0 with bit 11 set.
            Device.Send(19, 0, 0, 0x02, 0x00);
            WaitFor(() => Device.Since(from).Any(f => f.Item1 == 20 && f.Item2.SequenceEqual(new byte[] { 0, 0, 0, 0x08 })));

            from = Device.Count;
            KvmCardProxyManager.Instance.ClearAllGpos();
            WaitFor(() => Device.Since(from).Any(f => f.Item1 == 20 && f.Item2.SequenceEqual(new byte[] { 0, 0, 0, 0 })));
            Device.Send(19, 0, 0, 0x00, 0x00);
        }

        [Fact]
        public void GpiStatesOfTheSecondBankAreGpis17To32()
        {
            Start();
            var bridge = Get(TheCard, "Paths");

            // Bank 1 holds GPIs 17 to 32, lowest bit first.
            Device.Send(19, 1, 0, 0x03, 0x00);

            WaitFor(() => ((GpioCollection)Get(bridge, "LastSentInputStates"))?.Numbers.First() == 17);
            var states = (GpioCollection)Get(bridge, "LastSentInputStates");
            Assert.Equal(16, states.GpioList.Count);
            Assert.Equal(Gpio.State.Set, states.GetGpioState(17));
            Assert.Equal(Gpio.State.Set, states.GetGpioState(18));
            Assert.Equal(Gpio.State.NotSet, states.GetGpioState(19));
        }

        [Fact]
        public void OffAConsoleTheServerHoldsAVirtualCardWhoseGpiIOCanBeRouted()
        {
            Start();
            var virtualCard = KvmCardProxyManager.Instance.KvmCardProxies.Single(p => p.Serial == "ffff");
            var subHost = new SubHost(RoutingFixture.Desk, 0x135, "Virtual KVM");
            NetManager.Instance.Domains.Register(subHost);

            virtualCard.BuildAndRegisterGpiIO(ServerEnvironment, subHost);

            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(Pin(subHost, 1, 1), Pin(GpioSubHost, 2, 5)));
        }

        [Fact]
        public void AChosenLayoutIsShownAsChosenAndSentToTheCardAsOneItHas()
        {
            Start();
            var surface = new EventAssignerControl("KVM Control.134.Chooser", AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignById(surface, new FunctionId("KVM Control", AssignerRegularity.PerConsole, 0, 0));
            int from = Device.Count;

            // A layout the card has no switch setting for is sent as its mirror image.
            surface.Send(EnumValueEventArgs<KvmFunctions>.GetEnumValueEventArgs(KvmFunctions.Internal2LeftInternal1Right));
            Assert.Equal(new byte[] { (byte)KvmFunctions.Internal1LeftInternal2Right, 0 }, Awaited(from, 17));
            Awaited(KvmControl.Shown, e => e is EnumValueEventArgs<KvmFunctions> k && k.EnumValue == KvmFunctions.Internal2LeftInternal1Right);

            from = Device.Count;
            surface.Send(EnumValueEventArgs<KvmFunctions>.GetEnumValueEventArgs(KvmFunctions.AuxScreenLeftInternal2Right));
            Assert.Equal(new byte[] { (byte)KvmFunctions.AuxScreenLeftInternal2Right, 0 }, Awaited(from, 17));
        }

        [Fact]
        public void ALayoutOutsideTheTableIsRefused()
        {
            Start();

            Assert.Throws<ArgumentOutOfRangeException>(() => Manager.SetKvmFunction((KvmFunctions)16));
            Assert.Contains("Only values from 0 to 15 are valid", RunCommands("KVMcard.KVMFunction 16"));
        }

        [Fact]
        public void TheCardsScreenPositionsAndConnectedInputsAreShown()
        {
            Start();

            // Each position byte holds x in bits 4-5 and y in bits 0-3.
            Device.Send(16, 0x23, 0x10);
            Awaited(PrimaryPosition.Shown, e => e is IntListValueEventArgs l && l.IntListValue.SequenceEqual(new[] { 2, 3 }));
            Awaited(SecondaryPosition.Shown, e => e is IntListValueEventArgs l && l.IntListValue.SequenceEqual(new[] { 1, 0 }));

            // The secondary screen's position stays hidden: the bit that would report its display is retired.
            Device.Send(18, 0x03, 0x00, 0x00, 0x00);
            Awaited(KvmConnections.Shown, e => e is EnumValueEventArgs<KvmDisplayConnections> c && c.EnumValue == ((KvmDisplayConnections)1 | KvmDisplayConnections.UserPc1));
            WaitFor(() => SecondaryPosition.Prepared.LastOrDefault()?.OutputValid == OutputValidity.OutputInvalid);
        }

        [Fact]
        public void TheCardsFirmwareVersionIsShownAgainstTheBundledOne()
        {
            Start();

            Device.Send(3, Encoding.ASCII.GetBytes("3.7\0"));

            var versions = (VersionListValueEventArgs)Awaited(FirmwareVersion.Shown, e => e is VersionListValueEventArgs v && v.Versions.Single().CurrentVersion == "3");
            var version = versions.Versions.Single();
            // No firmware file is bundled here, so no version is required.
            Assert.Equal(string.Empty, version.RequiredVersion);
            Assert.True(version.UpdateRequired);
            Assert.Contains("Current Version: 3, Required Version 0", RunCommands("KVMcard.Versions"));
        }

        [Fact]
        public void ConsoleCommandsDriveTheCard()
        {
            Start();
            int from = Device.Count;

            RunCommands("KVMcard.GPO 3 1", "KVMcard.KVM t f t f", "KVMcard.SendProgEmuCmd 5", "KVMcard.RGpi", "KVMcard.RequestKvmStates");

            WaitFor(() => Device.Since(from).Count(f => f.Item1 == 20) == 2);
            var sent = Device.Since(from);
            Assert.Equal(new byte[] { 0, 0, 0x04, 0 }, sent.First(f => f.Item1 == 20).Item2);
            // Address bits 0 and 2 are layout 5, which the card takes as layout 1.
            Assert.Equal(new byte[] { 1, 0 }, Awaited(from, 17));
            Assert.Equal(new byte[] { 5 }, Awaited(from, 28));
            Awaited(from, 30);
            Awaited(from, 29);
        }

        [Fact]
        public void GpiDataForABankBeyondTheSecondIsRefused()
        {
            Start();

            var bridge = Get(TheCard, "Paths");
            Assert.Throws<ArgumentOutOfRangeException>(() => Call(bridge, "ProcessGpiData", (ushort)2, (ushort)1));
        }

        [Fact]
        public void ACardAskingForAReconnectGoesOfflineAndIsFoundAgain()
        {
            Start();

            Device.Send(6);

            WaitFor(() => TheCard.Connection == null);
            Start();
            Assert.NotNull(TheCard.Connection);
        }

        [Fact]
        public void AFirmwareUpdateWithoutItsFileFailsAndTheCardIsOpenedAgain()
        {
            Start();

            string output = RunCommands("KVMcard.Update /nowhere/FirmwareD122.bin");

            Assert.Contains("in progress False, 'KVM firmware update error' (0%)", output);
            Assert.Null(TheCard.Connection);
            Start();
        }
    }
}

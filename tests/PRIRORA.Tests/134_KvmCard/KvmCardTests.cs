using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.FtdiComms;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.TempestSerialProtocol;
using Xunit;
using Card = PRIRORA.KvmCard.KvmCard;
using static PRIRORA.Tests.KvmCard.KvmCardBed;

namespace PRIRORA.Tests.KvmCard
{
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

            var cards = (KvmCardListValueEventArgs)Awaited(CardInformation.Inputs, e => e is KvmCardListValueEventArgs);
            Assert.Equal(new[] { Serial }, cards.KvmCardList.Select(c => c.Serial).ToArray());
        }

        [Fact]
        public void GpiStatesFromTheCardReachTheServersInputsDriver()
        {
            Start();

            // Bank 1 holds GPIs 17 to 32, lowest bit first.
            Device.Send(19, 1, 0, 0x03, 0x00);

            var states = (GpioCollectionValueEventArgs)Awaited(InputsDriver.Inputs,
                e => e is GpioCollectionValueEventArgs g && g.GpioCollection.Numbers.First() == 17);
            Assert.Equal(16, states.GpioCollection.GpioList.Count);
            Assert.Equal(Gpio.State.Set, states.GpioCollection.GetGpioState(17));
            Assert.Equal(Gpio.State.Set, states.GpioCollection.GetGpioState(18));
            Assert.Equal(Gpio.State.NotSet, states.GpioCollection.GetGpioState(19));
        }

        [Fact]
        public void GpoStatesFromTheServerGoToTheCardInTwoBanks()
        {
            Start();
            int from = Device.Count;

            OutputsDriver.SendToDisplays(new GpioCollectionValueEventArgs(new GpioCollection(new List<Gpio>
            {
                new Gpio(1, Gpio.State.Set), new Gpio(2, Gpio.State.NotSet), new Gpio(3, Gpio.State.Set), new Gpio(17, Gpio.State.Set)
            })));

            WaitFor(() => Device.Since(from).Count(f => f.Item1 == 20) == 2);
            var banks = Device.Since(from).Where(f => f.Item1 == 20).Select(f => f.Item2).ToList();
            Assert.Equal(new byte[] { 0, 0, 0x05, 0 }, banks[0]);
            Assert.Equal(new byte[] { 1, 0, 0x01, 0 }, banks[1]);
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

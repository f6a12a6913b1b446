/*
 * Sends the firmware version of a card driver's internal I/O to the displays as a one-entry
 * version list. It sends once on construction and again on every change to the fitted state or
 * firmware version. While the card is not fitted nothing is sent, so the displays keep the last
 * list they got.
 */
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using System;

namespace LocalIO.GenericControl
{
    internal sealed class FirmwareVersionAssignerFunction : OutputOnlyAssignerFunction
    {
        private readonly CardDriver cardDriver;

        private readonly int userData;

        public FirmwareVersionAssignerFunction(int user, CardDriver parent)
            : base("Firmware", AssignerRegularity.DetailTrace, user, 0, DisplayAs.VersionList, null)
        {
            this.cardDriver = parent;
            this.userData = user;
            cardDriver.IsFittedChanged += this.OnIsFittedChanged;
            cardDriver.FirmwareVersionChanged += this.OnFirmwareVersionChanged;
            // Sending right after subscribing gives the displays a value without waiting for the
            // first event.
            this.SendVersions();
        }

        private void OnIsFittedChanged(object sender, EventArgs e)
        {
            this.SendVersions();
        }

        private void OnFirmwareVersionChanged(object sender, EventArgs e)
        {
            this.SendVersions();
        }

        private void SendVersions()
        {
            if (!this.cardDriver.IsFitted)
            {
                return;
            }
            // The entry is built by the DSP driver's firmware updater, labelled "Internal I/O",
            // and carries the user data both in the component info and as a separate argument.
            IOFirmwareUpdater ioFirmwareUpdater = RouterCardHost.DspDriver.IoFirmwareUpdater;
            VersionData[] data = new VersionData[]
                    {
                        ioFirmwareUpdater.VersionDataBuilder.Get023VersionData(new VersionedComponentInfo("Internal I/O", this.cardDriver.FirmwareVersion, this.userData, 0, true), this.userData)
                    };
            this.SendToDisplays(new VersionListValueEventArgs(data));
        }
    }
}

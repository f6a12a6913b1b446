/*
 * Publishes the hosted I/O card's firmware version to displays as a list holding one version
 * entry. The constructor subscribes to the fitted-state and firmware-version events and then
 * publishes once straight away. Each event republishes the driver's current version, and nothing
 * is sent while the card is not fitted.
 */
#region using

using System;
using PRIRORA.AssignerLib;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;

#endregion

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Outboard display of the firmware version
    /// </summary>
    // ReSharper disable once InconsistentNaming
    internal sealed class FirmwareVersionFunction : OutputOnlyAssignerFunction
    {
        #region Constructors

        public FirmwareVersionFunction(int miniInstanceNumber, CardDriver cardDriver)
            : base("Firmware", AssignerRegularity.Local, miniInstanceNumber, 0, DisplayAs.Version, null)
        {
            this.cardDriver = cardDriver;
            // The instance number is stored here and used twice: in the component info and as the
            // second argument to the version data builder.
            this.virtualCount = miniInstanceNumber;
            cardDriver.IsFittedChanged += OnIsFittedChanged;
            cardDriver.FirmwareVersionChanged += OnVersionChanged;
            UpdatePath();
        }

        #endregion

        #region Methods

        private void OnIsFittedChanged(object sender, EventArgs e)
        {
            UpdatePath();
        }

        private void OnVersionChanged(object sender, EventArgs eventArgs)
        {
            UpdatePath();
        }

        private void UpdatePath()
        {
            // An unfitted card gets no update at all, and no empty list is sent in its place.
            if (!cardDriver.IsFitted)
            {
                return;
            }
            var vdb = RouterCardHost.DspDriver.IoFirmwareUpdater.VersionDataBuilder;
            var vd = new VersionData[]
            {
                vdb.Get023VersionData(
                        new VersionedComponentInfo("Internal I/O", cardDriver.FirmwareVersion,
                            virtualCount, 0), virtualCount)
            };
            SendToDisplays(new VersionListValueEventArgs(vd));
        }

        #endregion

        #region Fields

        private readonly CardDriver cardDriver;

        private readonly int virtualCount;

        #endregion
    }
}

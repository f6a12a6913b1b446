/*
 * Publishes firmware version information for one card's internal I/O to the displays. The version
 * list is built at construction and rebuilt whenever the card's fitted state or firmware version
 * changes; both events lead to the same refresh. While the card is not fitted, no update is sent.
 */
using PRIRORA.IOCard;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;

namespace LocalIO.GenericControl
{
    internal sealed class DiskSettingsMethodTree
        : OutputOnlyAssignerFunction
    {
        private readonly CardDriver previousCancelAndchildWrapper;
        private readonly int firstUrlAndchildWrapper;

        public DiskSettingsMethodTree(int outputCollection, CardDriver childWrapper)
            : base("Firmware", AssignerRegularity.Absolute, outputCollection, 0, DisplayAs.FirmwareArray)
        {
            previousCancelAndchildWrapper = childWrapper;
            firstUrlAndchildWrapper = outputCollection;
            childWrapper.IsFittedChanged += OrderView;
            childWrapper.FirmwareVersionChanged += DeleteDialog;
            ReduceActivity();
        }

        private void OrderView(object outputCollection, System.EventArgs childWrapper)
        {
            ReduceActivity();
        }

        private void DeleteDialog(object outputCollection, System.EventArgs childWrapper)
        {
            ReduceActivity();
        }

        private void ReduceActivity()
        {
            // An unfitted card sends nothing, including right after it changes from fitted to
            // unfitted.
            if (!previousCancelAndchildWrapper.IsFitted)
                return;
            var u = RouterCardHost.DspDriver.IoFirmwareUpdater;
            // The card number goes both into the component info and as the separate second
            // argument, and the list always holds exactly one entry.
            var oldItems = new[]
            {
                u.VersionDataBuilder.Get023VersionData(
                    new VersionedComponentInfo("Internal I/O", previousCancelAndchildWrapper.FirmwareVersion, firstUrlAndchildWrapper, 0, true),
                    firstUrlAndchildWrapper)
            };
            SendToDisplays(new VersionListValueEventArgs(oldItems));
        }
    }
}

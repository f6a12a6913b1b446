/*
 * Declares one method, ReplacePage, which takes a ConMon Client.
 */
namespace PRIRORA.TempestDante.IODevice {
    internal interface DockingPaneSetDriveConverter {
        void ReplacePage(PRIRORA.DanteDotNet.ConMon.Client client);
    }
}

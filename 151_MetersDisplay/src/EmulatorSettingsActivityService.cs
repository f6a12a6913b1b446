/*
 * An assigner subclass, returned by the application's CreateAssigner override, whose static
 * handler passes each message event's arguments to StatusBar.SendMessage.
 */
namespace MetersDisplay {
    using PRIRORA.AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UtilsLib;

    public class EmulatorSettingsActivityService : ConnectedAssigner {
        static private void OnStatusMessage(object sender, MsgEventArgs e) {
            StatusBar.SendMessage(e);
        }
    }
}

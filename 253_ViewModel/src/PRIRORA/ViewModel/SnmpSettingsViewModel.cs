using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel
{
    /// <summary>
    /// SNMP settings on the connectivity page: the enable switch, the user name and the MIB file
    /// export, on the "Snmp.Enabled", "Snmp.Username" and "Snmp.ExportMibFile" controls of the
    /// page's scope (the audio server's SNMP functions of those names).
    /// </summary>
    public class SnmpSettingsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public SnmpSettingsViewModel()
        {
            AddChildren(SnmpEnabled = new LedSwitchAssignerControlViewModel(),
                        SnmpUsername = new StringAssignerControlViewModel(),
                        ExportMibFile = new LedSwitchAssignerControlViewModel());
        }

        public LedSwitchAssignerControlViewModel SnmpEnabled { get; private set; }

        public StringAssignerControlViewModel SnmpUsername { get; private set; }

        public LedSwitchAssignerControlViewModel ExportMibFile { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            var snmpScope = assignerScope.Extend("Snmp.");
            snmpScope.BuildAssignerControl(SnmpEnabled, "Enabled");
            snmpScope.BuildAssignerControl(SnmpUsername, "Username");
            snmpScope.BuildAssignerControl(ExportMibFile, "ExportMibFile");
        }
    }
}

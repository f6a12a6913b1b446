/*
 * Declares an assigner function that hands its name, regularity, regular and index to the base
 * with the IP-settings-list display mode and ignores every input value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.OscControl.Assigner.Functions
{
    public class OscDevicesIpSettingsFunction : AssignerFunction
    {
        public OscDevicesIpSettingsFunction(string name, AssignerRegularity regularity, int regular, int index) : base(name, regularity,
            regular, index, DisplayAs.DisplayAsIpSettingsList)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}

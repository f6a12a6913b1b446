/*
 * Power-handling options for a display adapter: whether to switch it off on hibernate or standby,
 * and the standby power state.
 */
namespace PRIRORA.ScreenConfigurationLib
{
    public class HibernationSettings
    {
        public HibernationSettings()
        {
        }

        public string DisplayAdaptor { get; set; }
        public bool TurnOffOnHibernate { get; set; }

        public PowerState StandbyPowerState { get; set; }
        public bool TurnOffOnStandby { get; set; }
    }
}

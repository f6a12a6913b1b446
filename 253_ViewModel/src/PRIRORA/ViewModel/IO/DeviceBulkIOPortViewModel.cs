using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO.Device;

namespace PRIRORA.ViewModel.IO
{
    /// <summary>
    /// A port of a card or port range that hosts I/O devices: the port's lock, rate, redundancy and
    /// bulk I/Os, and the devices found on it, whose gains and attention LED clearers it holds.
    /// </summary>
    public class DeviceBulkIOPortViewModel : MadiPortViewModel, IHostsDevices
    {
        protected internal DeviceBulkIOPortViewModel(MadiPortRangeViewModel hostCard, short numberOnCard)
            : base(hostCard.Regularity, hostCard.Number, numberOnCard)
        {
            HostCard = hostCard;

            AddChildren(Devices = new DevicesViewModel(this, IOCount));
        }

        public MadiPortRangeViewModel HostCard { get; private set; }

        public DevicesViewModel Devices { get; private set; }

        public SelectableRealAssignerControlData[] AdcGains => Devices?.AdcGains;

        public SelectableRealAssignerControlData[] DacGains => Devices?.DacGains;

        public LedSwitchAssignerControlViewModel[] AttentionLedsClearers => Devices?.AttentionLedsClearers;

        public override void Load()
        {
            base.Load();

            // The devices' controls are named in the port's scope, beside its own.
            using (AssignerScope scope = BuildAssignerScope())
                Devices.LoadInScope(scope);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    HostCard = null;
                    Devices = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

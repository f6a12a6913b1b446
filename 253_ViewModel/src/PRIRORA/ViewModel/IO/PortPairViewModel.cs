/*
 * Pairs two consecutive ports of a MadiPortRangeViewModel for redundancy. The constructor creates
 * both ports through the parent's factory and points each port back at the pair. It then hands the
 * first port's device settings to both ports' devices as redundant settings. Load binds a
 * redundancy status LED under the parent's regularity and number, with the pair number as the
 * index.
 */
using System;

using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.IO.Device;

namespace PRIRORA.ViewModel.IO
{
    public class PortPairViewModel : ContainerViewModel
    {
        /// <summary>
        /// parent and getPortViewModel must both be non-null; getPortViewModel is called with the
        /// on-card port numbers.
        /// </summary>
        internal PortPairViewModel(MadiPortRangeViewModel parent, int pairNumber, global::ViewModel.DatabaseTypeViewOptions getPortViewModel)
        {
            PriroraAssert.Assert(parent != null);
            PriroraAssert.Assert(getPortViewModel != null);

            this.pairNumber = pairNumber;
            hostingApplication = parent;

            AddChildren(
                RedundancyStatus = new LedAssignerControlViewModel());

            // Pair n covers ports 2n-1 and 2n: pair 1 gives offset 0 and ports 1 and 2, and pair 3
            // gives offset 4 and ports 5 and 6.
            int portPair1BasedNumberOnSystem = (pairNumber - 1) * 2;

            int firstPairNumberOnCard = portPair1BasedNumberOnSystem + 1;
            int secondPairNumberOnCard = portPair1BasedNumberOnSystem + 2;


            AddChildren(
                FirstPort = getPortViewModel(
                    (short)firstPairNumberOnCard),
                SecondPort = getPortViewModel(
                    (short)secondPairNumberOnCard));

            // These back-links let each port reach the pair that owns it.
            FirstPort.RedundantPair = this;
            SecondPort.RedundantPair = this;

            // This must run after both ports exist, because the settings come from FirstPort's
            // devices.
            SetSettingsObjects();
        }

        private void SetSettingsObjects()
        {
            // This is null when the first port or its devices are missing; null is then written to
            // each port's devices. Otherwise the first port's own devices receive their own
            // settings as redundant settings.
            SettingsViewModel settings = Devices?.Settings;

            void SetSettings(DeviceBulkIOPortViewModel port)
            {
                if (port == null)
                    return;

                DevicesViewModel parentDevice = port.Devices;

                if (parentDevice != null)
                {
                    parentDevice.RedundantDeviceSettings = settings;
                }
            }

            SetSettings(FirstPort);
            SetSettings(SecondPort);
        }

        public int PairNumber => pairNumber;
        /// <summary>
        /// Derived from the first port on each read, so it becomes null once Dispose clears
        /// FirstPort.
        /// </summary>
        public DevicesViewModel Devices => FirstPort?.Devices;

        public LedAssignerControlViewModel RedundancyStatus
        {
            get { return redundancyStatus; }
            private set { redundancyStatus = value; }
        }

        public DeviceBulkIOPortViewModel FirstPort
        {
            get { return firstPort; }
            private set { firstPort = value; }
        }

        public DeviceBulkIOPortViewModel SecondPort
        {
            get { return secondPort; }
            private set { secondPort = value; }
        }

        public override void Load()
        {
            base.Load();

            RedundancyStatus.BuildAssignerControl(new AssignerScope
            {
                Regularity = hostingApplication.Regularity,
                Regular = hostingApplication.Number,
                Index = pairNumber
            },
            "CardRedundantPairStatus");
        }

        protected override void Dispose(bool disposing)
        {
            try
            { 
                if (disposing)
                {
                    RedundancyStatus = null;
                    FirstPort = null;
                    SecondPort = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private readonly int pairNumber;
        /// <summary>
        /// Kept so that Load can read the parent's Regularity and Number.
        /// </summary>
        private readonly MadiPortRangeViewModel hostingApplication;
        private LedAssignerControlViewModel redundancyStatus;
        private DeviceBulkIOPortViewModel firstPort;
        private DeviceBulkIOPortViewModel secondPort;
    }
}

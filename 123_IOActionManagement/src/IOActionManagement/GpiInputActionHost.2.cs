/*
 * Connects a GPI input port to the input action pipeline. The constructor opens a GpiSignalDest
 * for the port and subscribes to its DetectedActivity event, and each detection is handed to the
 * base class's ProcessActivity. The host accepts only GpioInputActionEventArgs settings, is
 * routable and exposes the destination through ClosePartition until it is disposed.
 */
using PRIRORA.GpiIO;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;

namespace IOActionManagement
{
    internal sealed class GpiInputActionHost : InputActionHost
    {
        public GpiInputActionHost(int portIndex, InputAction.FireHandler fireHandler) : base(fireHandler)
        {
            // The destination receives portIndex + 1, so port index 0 opens destination 1.
            GpiSignalDest = new GpiSignalDest(portIndex + 1, NUM_LINES);
            GpiSignalDest.DetectedActivity += OnDetectedActivity;
        }

        public override bool IsRoutable
        {
            get
            {
                return true;
            }
        }

        private GpiSignalDest GpiSignalDest
        {
            get
            {
                return gpiSignalDest;
            }
            set
            {
                gpiSignalDest = value;
            }
        }

        internal override ITriggerSignalDest ClosePartition
        {
            get
            {
                return GpiSignalDest;
            }
        }

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is GpioInputActionEventArgs;
        }

        private void OnDetectedActivity(object sender, GpiInputEventArgs input)
        {
            ProcessActivity(input);
        }

        /// <summary>
        /// Unsubscribes before disposing so no late event reaches ProcessActivity, and clears the
        /// field so a second Dispose skips this cleanup and ClosePartition then returns null. The
        /// finally block makes base.Dispose run even if the destination's Dispose throws, and when
        /// disposing is false the destination is left alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }
                var signalDest = GpiSignalDest;
                if (signalDest != null)
                {
                    signalDest.DetectedActivity -= OnDetectedActivity;
                    signalDest.Dispose();
                    GpiSignalDest = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public const int NUM_LINES = 12;
        private GpiSignalDest gpiSignalDest;
    }
}

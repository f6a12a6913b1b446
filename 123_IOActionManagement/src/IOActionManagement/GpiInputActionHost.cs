/*
 * Hosts one GPI input. The constructor builds a signal destination from the index and subscribes
 * to its activity event, so each detected activity goes to the base class's ProcessActivity. The
 * destination is exposed as Dest for routing. Only GpioInputActionEventArgs settings are accepted,
 * and Dispose detaches the handler before disposing the destination.
 */
using PRIRORA.GpiIO;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class GpiInputActionHost : InputActionHost
    {
        /// <summary>
        /// Passed as the second argument to every GpiSignalDest this host creates.
        /// </summary>
        public const int GpiCount = 12;
        private GpiSignalDest _gpiSignalDest;
        public GpiInputActionHost(int index, InputAction.FireHandler fireHandler) : base(fireHandler)
        {
			// The destination is numbered one above the zero-based index, so index 0 yields
			// destination 1.
			GpiSignalDest = new GpiSignalDest(index + 1, GpiCount);
            GpiSignalDest.DetectedActivity += OnDetectedActivity;
        }

        public override bool IsRoutable
        {
            get { return true; }
        }

        private GpiSignalDest GpiSignalDest
        {
            get { return _gpiSignalDest; }
            set { _gpiSignalDest = value; }
        }

        internal override ITriggerSignalDest Dest
        {
            get { return GpiSignalDest; }
        }

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is GpioInputActionEventArgs;
        }

        private void OnDetectedActivity(object sender, GpiInputEventArgs e)
        {
            ProcessActivity(e);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                    return;
                GpiSignalDest gpiSignalDest = GpiSignalDest;
                if (gpiSignalDest == null)
                    return;
                // Unsubscribing before disposal stops further activity events from reaching this
                // host, and clearing the property afterwards makes a second Dispose return early.
                gpiSignalDest.DetectedActivity -= OnDetectedActivity;
                gpiSignalDest.Dispose();
                GpiSignalDest = null;
            }
            finally
            {
                // The finally block runs base disposal even on the early returns and when the
                // cleanup above throws.
                base.Dispose(disposing);
            }
        }
    }
}

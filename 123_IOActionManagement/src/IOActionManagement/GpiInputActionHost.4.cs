/*
 * Connects a GPI signal source to the input action host. The constructor creates a GpiSignalDest
 * for the port and subscribes to its activity event, and each activity is handed to the base
 * class's ProcessActivity. The host is routable, accepts only GpioInputActionEventArgs and exposes
 * the source as its copy connection.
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
        public const int GpiCount = 12;

        private GpiSignalDest gpiSignalDest;

        // Constructors

        public GpiInputActionHost(int portIndex, InputAction.FireHandler fireHandler) : base(fireHandler)
        {
            // The port index is passed on shifted by one, so index 0 becomes 1.
            GpiSignalDest = new GpiSignalDest(portIndex + 1, GpiCount);
            GpiSignalDest.DetectedActivity += OnDetectedActivity;
        }

        // Properties

        public override bool IsRoutable => true;

        private GpiSignalDest GpiSignalDest
        {
            get => gpiSignalDest;
            set => gpiSignalDest = value;
        }

        internal override ITriggerSignalDest CopyConnection => GpiSignalDest;

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is GpioInputActionEventArgs;
        }

        // Private Methods

        private void OnDetectedActivity(object sender, GpiInputEventArgs e)
        {
            ProcessActivity(e);
        }

        // Protected Methods

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                GpiSignalDest obj = GpiSignalDest;

                // Unsubscribing before disposal stops further activity from reaching this host.
                // Clearing the field makes CopyConnection return null afterwards, and a second
                // Dispose then skips this block.
                if (obj != null)
                {
                    obj.DetectedActivity -= OnDetectedActivity;
                    obj.Dispose();

                    GpiSignalDest = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

/*
 * Input host that listens on a GPI signal destination and passes each detected activity to the
 * base class's ProcessActivity. The constructor creates the destination from a one-based number
 * and the shared rootGenerator constant, subscribes to it and exposes it through ListConnection.
 * ProcessesSettings accepts only GpioInputActionEventArgs. Disposal unhooks the handler before it
 * disposes the destination.
 */
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Provides events for supported type of inputs to be delivered to output targets.
    /// </summary>
    internal sealed class BookmarkEventArgsMemoryResolver : InputActionHost
    {
        public const int rootGenerator = 12;

        public BookmarkEventArgsMemoryResolver(int index, InputAction.FireHandler fireHandler)
            : base(fireHandler)
        {
            // The index is zero-based here and the destination number is one-based, so index 0
            // creates destination 1.
            GpiSignalDest              = new GpiSignalDest(index + 1, rootGenerator);
            GpiSignalDest.DetectedActivity += OnDetectedActivity;
        }

        public override bool IsRoutable
        {
            get { return true; }
        }

        private GpiSignalDest GpiSignalDest { get; set; }

        internal override ITriggerSignalDest ListConnection
        {
            get { return GpiSignalDest; }
        }

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is GpioInputActionEventArgs;
        }

        private void OnDetectedActivity(object sender, GpiInputEventArgs input)
        {
            ProcessActivity(input);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                    return;

                // The property is read once into a local. The handler is removed before Dispose,
                // and the property is set to null afterwards, so a repeated Dispose call skips
                // this block. The finally block runs base disposal even if this part throws.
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

    }
}

/*
 * Input host for GPI settings that owns a GpiSignalDest created for its port and forwards each
 * DetectedActivity event to the base ProcessActivity. It accepts only GpioInputActionEventArgs, is
 * routable and exposes the signal destination as its ShowActivator. Dispose detaches the handler
 * before disposing the destination, then clears the field.
 */
using System;
using PRIRORA.GpiIO;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class GpiInputActionHost : InputActionHost
    {
        public const int GpiCount = 12;
        private GpiSignalDest gpiSignalDest;

        public GpiInputActionHost(int portIndex, InputAction.FireHandler fireHandler) : base(fireHandler)
        {
            // The destination receives portIndex + 1, so port index 0 is passed as 1, along with
            // the GpiCount of 12.
            this.GpiSignalDest = new GpiSignalDest(portIndex + 1, GpiCount);
            this.GpiSignalDest.DetectedActivity += new EventHandler<GpiInputEventArgs>(this.OnDetectedActivity);
        }

        public override bool IsRoutable => true;

        private GpiSignalDest GpiSignalDest
        {
            get => this.gpiSignalDest;
            set => this.gpiSignalDest = value;
        }

        internal override ITriggerSignalDest ShowActivator => (ITriggerSignalDest)this.GpiSignalDest;

        public override bool ProcessesSettings(InputActionEventArgs actionSettings) => actionSettings is GpioInputActionEventArgs;

        private void OnDetectedActivity(object sender, GpiInputEventArgs input) => this.ProcessActivity(input);

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                    return;
                GpiSignalDest signalDest = this.GpiSignalDest;
                if (signalDest != null)
                {
                    // Unsubscribing first stops activity raised during or after disposal from
                    // reaching this host.
                    signalDest.DetectedActivity -= new EventHandler<GpiInputEventArgs>(this.OnDetectedActivity);
                    ((FixedConfigurationIO)signalDest).Dispose();
                    this.GpiSignalDest = (GpiSignalDest)null;
                }
            }
            finally
            {
                // Runs even when disposing is false or the cleanup throws, so the base cleanup
                // always happens.
                base.Dispose(disposing);
            }
        }
    }
}

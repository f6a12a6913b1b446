/*
 * Drives GPI output for output actions. The constructor creates a GpiSelriFen for the port, and
 * ApplyActionToOutput forwards the Message of a GpioOutputActionEventArgs to its GenerateOutput.
 * ProcessesSettings accepts only that settings type. Once Dispose has released and cleared the
 * GpiSelriFen, applied actions produce no output.
 */
using PRIRORA.GpiIO;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal sealed class GpiOutputActionHost : OutputActionHost
    {
        public const int GpiCount = 12;

        private GpiSelriFen gpiSelriFen;

        // Constructors

        public GpiOutputActionHost(int portIndex) : base()
        {
            // The port index is passed on shifted by one, so index 0 becomes 1.
            GpiSelriFen = new GpiSelriFen(portIndex + 1, GpiCount);
        }

        // Properties

        public override bool IsRoutable => true;

        private GpiSelriFen GpiSelriFen
        {
            get => gpiSelriFen;
            set => gpiSelriFen = value;
        }

        internal override ITriggerSelriFen JoinView => GpiSelriFen;

        // Protected Methods

        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            GpioOutputActionEventArgs gpioOutputAction = actionSettings as GpioOutputActionEventArgs;
            // Settings are expected to be GpioOutputActionEventArgs, the only type
            // ProcessesSettings accepts. The property is read into a local once, so the null check
            // and the call both see the same value.
            GpiSelriFen gpi = GpiSelriFen;

            if (gpi != null)
            {
                gpi.GenerateOutput(gpioOutputAction.Message);
            }
        }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            return actionSettings is GpioOutputActionEventArgs;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                GpiSelriFen obj = GpiSelriFen;

                if (obj != null)
                {
                    obj.Dispose();

                    GpiSelriFen = null;
                }
            }
            finally
            {
                // The finally block runs the base Dispose on every path, including the early
                // return when not disposing.
                base.Dispose(disposing);
            }
        }
    }
}

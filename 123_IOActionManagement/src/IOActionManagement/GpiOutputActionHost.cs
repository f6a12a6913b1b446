/*
 * Drives a GPI output port from output actions. The constructor opens a GpiSelriFen for the port,
 * ApplyActionToOutput passes the settings' Message to its GenerateOutput, and Dispose releases it.
 * The host is routable, accepts only GpioOutputActionEventArgs settings and exposes the
 * GpiSelriFen through IncreasePlugin.
 */
using PRIRORA.GpiIO;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;

namespace IOActionManagement
{
    internal sealed class GpiOutputActionHost : OutputActionHost
    {
        public GpiOutputActionHost(int portIndex) : base()
        {
            // Passes portIndex + 1, so port index 0 becomes 1.
            GpiSelriFen = new GpiSelriFen(portIndex + 1, NUM_LINES);
        }

        public override bool IsRoutable
        {
            get
            {
                return true;
            }
        }

        private GpiSelriFen GpiSelriFen
        {
            get
            {
                return gpiSelriFen;
            }
            set
            {
                gpiSelriFen = value;
            }
        }

        internal override ITriggerSelriFen IncreasePlugin
        {
            get
            {
                return GpiSelriFen;
            }
        }

        /// <summary>
        /// Expects the settings type that ProcessesSettings accepts, since the as-cast yields null
        /// for any other type; once the host is disposed the field is null and the call does
        /// nothing.
        /// </summary>
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            var gpioSettings = actionSettings as GpioOutputActionEventArgs;
            var selriFen = GpiSelriFen;
            if (selriFen != null)
            {
                selriFen.GenerateOutput(gpioSettings.Message);
            }
        }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            return actionSettings is GpioOutputActionEventArgs;
        }

        /// <summary>
        /// Clears the field after disposing it so a repeat call does nothing and later outputs are
        /// dropped; base.Dispose runs in finally even if that Dispose throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }
                var selriFen = GpiSelriFen;
                if (selriFen != null)
                {
                    selriFen.Dispose();
                    GpiSelriFen = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public const int NUM_LINES = 12;
        private GpiSelriFen gpiSelriFen;
    }
}

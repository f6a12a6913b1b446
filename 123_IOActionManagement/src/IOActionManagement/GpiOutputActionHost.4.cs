/*
 * Output host for GPI settings that owns a GpiSelriFen for its port and passes each accepted
 * action's Message to its GenerateOutput. It accepts only GpioOutputActionEventArgs, is routable
 * and exposes the GpiSelriFen as ResolvePartition. Dispose disposes it through
 * FixedConfigurationIO and clears the field.
 */
using PRIRORA.GpiIO;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik;

namespace IOActionManagement
{
    internal sealed class GpiOutputActionHost : OutputActionHost
    {
        public const int GpiCount = 12;
        private GpiSelriFen gpiSelriFen;

        /// <summary>
        /// Passes portIndex + 1, so port index 0 becomes 1, together with the GpiCount of 12.
        /// </summary>
        public GpiOutputActionHost(int portIndex) => this.GpiSelriFen = new GpiSelriFen(portIndex + 1, GpiCount);

        public override bool IsRoutable => true;

        private GpiSelriFen GpiSelriFen
        {
            get => this.gpiSelriFen;
            set => this.gpiSelriFen = value;
        }

        internal override ITriggerSelriFen ResolvePartition => (ITriggerSelriFen)this.GpiSelriFen;

        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            GpioOutputActionEventArgs outputActionEventArgs = actionSettings as GpioOutputActionEventArgs;
            GpiSelriFen selriFen = this.GpiSelriFen;
            // After Dispose the field is null, so later actions are dropped here instead of
            // reaching a disposed output.
            if (selriFen == null)
                return;
            selriFen.GenerateOutput(outputActionEventArgs.Message);
        }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings) => actionSettings is GpioOutputActionEventArgs;

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                    return;
                GpiSelriFen selriFen = this.GpiSelriFen;
                if (selriFen != null)
                {
                    ((FixedConfigurationIO)selriFen).Dispose();
                    this.GpiSelriFen = (GpiSelriFen)null;
                }
            }
            finally
            {
                // Runs even when disposing is false or the cleanup throws.
                base.Dispose(disposing);
            }
        }
    }
}

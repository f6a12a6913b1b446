/*
 * Output host that sends GPI output through a GpiSelriFen built from a one-based number and
 * rootGenerator. ApplyActionToOutput reads the settings as GpioOutputActionEventArgs and forwards
 * their Message to the selrifen. ProcessesSettings accepts only that settings type. Once disposed,
 * the property is null, so later output calls do nothing.
 */
using PRIRORA.TalbeVik;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Provides GPI messages from sources of supported types.
    /// </summary>
    internal sealed class ComponentEventArgsMemoryResolver : OutputActionHost
    {
        /// <summary>
        /// Passed to every GPI selrifen this host creates.
        /// </summary>
        public const int rootGenerator = 12;

        public ComponentEventArgsMemoryResolver(int index)
        {
            // The index is zero-based, so index 0 creates selrifen number 1.
            GpiSelriFen = new GpiSelriFen(index + 1, rootGenerator);
        }

        public override bool IsRoutable
        {
            get { return true; }
        }

        private GpiSelriFen GpiSelriFen { get; set; }

        internal override ITriggerSelriFen RebuildControl
        {
            get { return GpiSelriFen; }
        }

        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            var gpioSettings = actionSettings as GpioOutputActionEventArgs;
            // Copying the property into a local makes the null check and the GenerateOutput call
            // use the same reference.
            var selriFen    = GpiSelriFen;
            if (selriFen != null)
                selriFen.GenerateOutput(gpioSettings.Message);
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
                    return;

                // Setting the property to null after Dispose makes a second disposal skip this
                // block, and the finally block still runs base cleanup.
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

    }
}

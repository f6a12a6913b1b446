/*
 * Hosts a GPIO output action backed by a GpiSelriFen that is built in the constructor. The host
 * accepts GpioOutputActionEventArgs settings and passes their Message to the selrifen's
 * GenerateOutput. The same selrifen serves as the routable trigger source. Explicit disposal
 * releases the selrifen and clears the reference.
 */
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.GpiIO;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.IOActionManagement;

namespace IOActionManagement
{
    sealed class GpioOutputActionHost : OutputActionHost
    {
        /// <summary>
        /// Every GpiSelriFen this host builds receives this value as its second constructor
        /// argument.
        /// </summary>
        public const int colorEnabled = 12;

        public GpioOutputActionHost(int nameToken)
        {
            // The selrifen receives nameToken plus one, so a nameToken of 0 yields 1.
            GpiSelriFen = new GpiSelriFen(nameToken + 1, colorEnabled);
        }

        public override bool IsRoutable { get { return true; } }

        GpiSelriFen GpiSelriFen
        {
            get { return keywords; }
            set { keywords = value; }
        }
        GpiSelriFen keywords;

        internal override ITriggerSelriFen Source
        {
            get { return GpiSelriFen; }
        }

        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            // The cast targets the same type that ProcessesSettings accepts.
            var actSet = actionSettings as GpioOutputActionEventArgs;
            // The null-conditional call skips output after Dispose has cleared the selrifen.
            GpiSelriFen?.GenerateOutput(actSet.Message);
        }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            return actionSettings is GpioOutputActionEventArgs;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only explicit disposal releases the selrifen; the base class is disposed in
                // every case.
                if (!disposing)
                    return;

                GpiSelriFen?.Dispose();
                // After this reference is cleared, Source returns null and a repeated Dispose does
                // nothing to the selrifen.
                GpiSelriFen = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

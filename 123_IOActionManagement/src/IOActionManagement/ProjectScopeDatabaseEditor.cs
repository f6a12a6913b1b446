/*
 * Wraps one GPI output device in an output action host. The constructor creates the device,
 * ApplyActionToOutput sends the Message of each GPIO output settings object to it, and Dispose
 * releases it. The host accepts only GpioOutputActionEventArgs and reports itself routable.
 */
using PRIRORA.GpiIO;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    /// <summary>
    /// GPI output host with 12 lines driving its GpiSelriFen.
    /// </summary>
    internal sealed class ProjectScopeDatabaseEditor : OutputActionHost
    {
        public const int idAvailable = 12;
        private GpiSelriFen querySet;

        public ProjectScopeDatabaseEditor(int outputID)
        {
            // The device index is outputID plus one, so outputID 2 opens 3. The literal 12 matches
            // idAvailable.
            GpiSelriFen = new GpiSelriFen(outputID + 1, 12);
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
                return querySet;
            }
            set
            {
                querySet = value;
            }
        }

        internal override ITriggerSelriFen ExtractBuilder
        {
            get
            {
                return this.GpiSelriFen;
            }
        }

        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            // Casts to the one settings type that ProcessesSettings accepts.
            GpioOutputActionEventArgs j = actionSettings as GpioOutputActionEventArgs;
            GpiSelriFen k = GpiSelriFen;
            // After Dispose the property is null, so actions arriving later are dropped instead of
            // reaching a released device.
            if(k == null)
                return;
            k.GenerateOutput(j.Message);
        }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            return actionSettings is GpioOutputActionEventArgs;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if(!disposing)
                    return;
                GpiSelriFen j = GpiSelriFen;
                if(j == null)
                    return;
                // No event subscription exists on this device, so disposing it and clearing the
                // property is all the cleanup needed before the base class runs.
                j.Dispose();
                GpiSelriFen = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

/*
 * Wraps a GPI selrifen for one port as an output action host. The constructor creates a
 * GpiSelriFen, ApplyActionToOutput sends the Message of accepted settings to it, and CloseBookmark
 * exposes it for routing. The host accepts only GpioOutputActionEventArgs and reports itself as
 * routable. Dispose releases the selrifen and clears the field before the base disposal runs.
 */
#region Using Directives

using System.Xml.Serialization;

using PRIRORA.GpiIO;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OutputActionLib;

#endregion Using Directives

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Hosts GPIO output actions and drives a GPI selrifen on the routed port.
    /// </summary>
    internal sealed class GpioOutputPortToggle : OutputActionHost
    {
        #region Constants
        public const int GPIO_NUM_BYTES = 12;
        #endregion Constants

        #region Private Attributes

        private GpiSelriFen gpiSelriFen;

        #endregion Private Attributes

        #region Constructor
        public GpioOutputPortToggle(int portNumber)
        {
            // Built with portNumber + 1 and GPIO_NUM_BYTES, so port 2 maps to selrifen 3.
            this.GpiSelriFen = new GpiSelriFen(portNumber + 1, GPIO_NUM_BYTES);
        }
        #endregion Constructor

        #region Properties

        public override bool IsRoutable { get { return true; } }

        private GpiSelriFen GpiSelriFen
        {
            get { return this.gpiSelriFen; }
            set { this.gpiSelriFen = value; }
        }

        internal override PRIRORA.RoutingEngine.IO.ITriggerSelriFen CloseBookmark
        {
            get { return this.GpiSelriFen; }
        }

        #endregion Properties

        #region Internal Methods
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            var settings = actionSettings as GpioOutputActionEventArgs;
            // Reading the field once into a local means the null check and GenerateOutput act on
            // the same reference, even if Dispose clears the field in between.
            GpiSelriFen slaveServer = this.GpiSelriFen;

            if (slaveServer != null)
                slaveServer.GenerateOutput(settings.Message);
        }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            return actionSettings is GpioOutputActionEventArgs;
        }
        #endregion Internal Methods

        #region IDispose Implementation
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                    return;

                if (this.GpiSelriFen != null)
                {
                    this.GpiSelriFen.Dispose();
                    // With the field cleared, later Dispose calls and ApplyActionToOutput skip the
                    // selrifen, and CloseBookmark returns null.
                    this.GpiSelriFen = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion IDispose Implementation
    }
}

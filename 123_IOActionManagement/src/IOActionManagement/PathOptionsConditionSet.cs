using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.IOActionManagement;

namespace IOActionManagement
{
    internal sealed class PathOptionsConditionSet : OutputActionHost
    {
        public PathOptionsConditionSet(int gpiPort) : base()
        {
            // create a new GPI, add on number to zero base index
            this.GpiSelriFen = new GpiSelriFen(gpiPort + 1, DEFAULT_PIN);
        }

        #region Properties

        /// <summary>
        /// Indicates whether routing object pin has been assigned
        /// </summary>
        public override bool IsRoutable
        {
            get { return true; }
        }

        private GpiSelriFen GpiSelriFen { get; set; }        

        internal override ITriggerSelriFen FormatVector
        {
            get
            {
                return this.GpiSelriFen;
            }
        }
        #endregion Properties

        #region Methods

        // The default index pin used for GPI communications
        public const int DEFAULT_PIN = 12;


        // Method to execute the GPI action on the local WriteOutput device
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            var gpi = actionSettings as GpioOutputActionEventArgs;
            var gpiOut = this.GpiSelriFen;

            // push through the management layer to the driver
            if (gpiOut != null)
            {
                // gpi.Message is read without a null check, so settings that are not GPIO throw
                // here. The adapter must filter them through ProcessesSettings first.
                gpiOut.GenerateOutput(gpi.Message);
            }
        }

        // Proper declaration so that the host doesnt receive events it shouldn't
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Needed")]
        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            // Accepts only GPIO output settings.
            return (actionSettings as GpioOutputActionEventArgs) != null;
        }

        #endregion Methods

        #region Core Implementation (Dispose Pattern)
        /// <summary>
        /// Called when this host is being disposed.
        /// </summary>
        /// <param name="disposing">True if the object is disposing, false if it is finalizing.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing) 
                {
                    return;
                }

                // Copied to a local so the check and the disposal act on one reference. Clearing
                // the property afterwards makes later outputs do nothing.
                var gpiSource = this.GpiSelriFen;
                if (gpiSource != null)
                {
                    gpiSource.Dispose();

                    this.GpiSelriFen = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}

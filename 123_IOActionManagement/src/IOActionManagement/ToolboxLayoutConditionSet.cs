using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine;
using PRIRORA.GpiIO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.IOActionManagement;

namespace IOActionManagement
{
    // description=Responds to incoming GPI signals

    // primary class=GpioInputAction
    internal sealed class ToolboxLayoutConditionSet : InputActionHost
    {
        #region Constants

        // the default pin of the connection
        public const int DEFAULT_PIN = 12;

        #endregion Constants

        // construction
        public ToolboxLayoutConditionSet(int gpiPort, InputAction.FireHandler eventHandler)
            : base(eventHandler)
        {
            // create the GPI session handler
            this.GpiSignalDest = new GpiSignalDest(gpiPort + 1, DEFAULT_PIN);

            // attach for incoming messages
            this.GpiSignalDest.DetectedActivity += this.AddXmlFile;
        }

        #region Properties

        /// <summary>
        /// Indicates whether routing object pin has been assigned
        /// </summary>
        public override bool IsRoutable
        {
            get { return true; }
        }

        private GpiSignalDest GpiSignalDest { get; set; }

        internal override ITriggerSignalDest ResolveSymbol
        {
            get
            {
                return this.GpiSignalDest;
            }
        }

        #endregion Properties

        #region Methods

        // Allows an action host to enlist itself dynamically
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Needed")]
        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            // Accepts only GPIO input settings, so MIDI and event settings are passed to other
            // hosts.
            return (actionSettings as GpioInputActionEventArgs) != null;
        }

        #endregion Methods

        #region Event Handlers

        /// <summary>
        /// Passes each detected GPI activity to the shared input processing in the base host.
        /// </summary>
        private void AddXmlFile(object sender, GpiInputEventArgs signal)
        {
            this.ProcessActivity(signal);
        }

        #endregion Event Handlers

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

                // The handler is detached before disposal, so no activity arrives on a host that
                // is being disposed. The property is then cleared.
                var gpiSource = this.GpiSignalDest;
                if (gpiSource != null)
                {
                    gpiSource.DetectedActivity -= this.AddXmlFile;
                    gpiSource.Dispose();
                    GpiSignalDest = null;
                }
            }
            finally
            {
                // The base dispose always runs, even if the teardown throws.
                base.Dispose(disposing);
            }
        }
        #endregion Core Implementation (Dispose Pattern)
    }
}

/*
 * Wraps a GPI signal destination for one port as an input action host. The constructor creates a
 * GpiSignalDest and subscribes to its DetectedActivity event, and each detected activity is handed
 * to the inherited ProcessActivity. The host accepts only GpioInputActionEventArgs settings,
 * reports itself as routable, and exposes the destination through ConnectDatabase. Dispose
 * unsubscribes, releases and clears the destination before the base disposal runs.
 */
#region Using Directives

using System.Xml.Serialization;

using PRIRORA.GpiIO;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;

#endregion Using Directives

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// This input port facilitates the issuance of Gpio input actions.
    /// </summary>
    internal sealed class GpioInputPortControl : InputActionHost
    {
        #region Constants
        /// <summary>
        /// Passed as the second constructor argument of GpiSignalDest for every port this class
        /// opens.
        /// </summary>
        public const int GPIO_NUM_BYTES = 12;
        #endregion Constants

        #region Private Attributes

        private GpiSignalDest gpiSignalDest;

        #endregion Private Attributes

        #region Constructor

        /// <summary>
        /// Constructor for the GpioInputPortControl class.
        /// </summary>
        /// <param name="portNumber">GPIO port number</param>
        /// <param name="issueInputActionHandler">handler for issuing input action</param>
        public GpioInputPortControl(
            int portNumber,
            InputAction.FireHandler issueInputActionHandler)
            : base(issueInputActionHandler)
        {
            // The destination is created with one more than the given port number, so a portNumber
            // of 0 opens destination 1.
            this.GpiSignalDest = new GpiSignalDest(portNumber + 1, GPIO_NUM_BYTES);

            // Dispose removes this same subscription before it disposes the destination.
            this.GpiSignalDest.DetectedActivity += this.HandleGpio;
        }

        #endregion Constructor

        #region Properties

        public override bool IsRoutable { get { return true; } }
        private GpiSignalDest GpiSignalDest
        {
            get { return this.gpiSignalDest; }
            set { this.gpiSignalDest = value; }
        }

        internal override PRIRORA.RoutingEngine.IO.ITriggerSignalDest ConnectDatabase
        {
            get { return this.GpiSignalDest; }
        }

        #endregion Properties

        #region Public Methods

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            // Only GpioInputActionEventArgs returns true; null and every other settings type
            // return false.
            return actionSettings is GpioInputActionEventArgs;
        }

        #endregion Public Methods

        #region Event Handling
        private void HandleGpio(object sender, GpiInputEventArgs args)
        {
            this.ProcessActivity(args);
        }

        #region IDispose Implementation
        protected override void Dispose(bool disposing)
        {
            try
            {
                // When called with disposing false, only the base disposal runs, through the
                // finally block.
                if (!disposing)
                    return;

                if (this.GpiSignalDest != null)
                {
                    this.GpiSignalDest.DetectedActivity -=
                        this.HandleGpio;
                    this.GpiSignalDest.Dispose();
                    this.GpiSignalDest = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion IDispose Implementation

        #endregion Event Handling
    }
}

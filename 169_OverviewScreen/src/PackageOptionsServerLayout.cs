using System;
using PRIRORA.ModalDialogLib;

namespace OverviewScreen
{
    /// <summary>
    /// Dialog content that passes its result on to a subscriber.
    /// </summary>
    internal class PackageOptionsServerLayout : VectorManagerServerLayout
    {
        /// <summary>
        /// Initialize a new instance of PackageOptionsServerLayout class
        /// </summary>
        public PackageOptionsServerLayout()
        {
        }

        /// <summary>
        /// Event raised when the dialog is closed.
        /// result is null when the dialog was exited without a result.
        /// </summary>
        public event SolutionTableServerLayout filterInitialized;

        /// <summary>
        /// Invokes dispose event
        /// </summary>
        /// <param name="result">result passed on as a copy</param>
        public void DisableWindow(PaneDictionaryServerLayout result)
        {
            // Copies the handler into a local so an unsubscription between the check and the call
            // cannot make it null.
            SolutionTableServerLayout eventHandle = this.filterInitialized;
            if (eventHandle != null)
            {
                // Subscribers get a new instance built from result, not the caller's object.
                eventHandle(new PaneDictionaryServerLayout(result));
            }
        }

        /// <summary>
        /// Invokes dispose event without a result
        /// </summary>
        public void ExitActivator()
        {
            SolutionTableServerLayout eventHandle = this.filterInitialized;
            if (eventHandle != null)
            {
                // Null tells subscribers the dialog closed without a result.
                eventHandle(null);
            }
        }

        /// <summary>
        /// Not raised by this dialog.
        /// </summary>
        event EventHandler<ImageFactoryServerLayout> VectorManagerServerLayout.timerInstance
        {
            // Accessors are empty, so handlers added here are dropped and never called.
            add
            {
            }

            remove
            {
            }
        }
    }
}

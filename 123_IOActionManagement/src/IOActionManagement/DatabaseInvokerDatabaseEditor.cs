/*
 * Binds one GPI signal destination to an input action host. The constructor creates the
 * destination and subscribes to its DetectedActivity event, and each event is handed to the base
 * class's ProcessActivity. Dispose detaches the handler and releases the destination. Only
 * GpioInputActionEventArgs settings are accepted, and the host reports itself routable.
 */
using System;
using PRIRORA.GpiIO;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class DatabaseInvokerDatabaseEditor : InputActionHost
    {
        public const int idAvailable = 12;
        private GpiSignalDest addressAvailable;

        public DatabaseInvokerDatabaseEditor(int outputID, InputAction.FireHandler firstLog)
            : base(firstLog)
        {
            // The destination gets outputID plus one, so outputID 0 becomes 1. The second argument
            // is the same 12 that idAvailable holds.
            this.GpiSignalDest = new GpiSignalDest(outputID + 1, 12);
            this.GpiSignalDest.DetectedActivity += new EventHandler<GpiInputEventArgs>(PublishEditor);
        }

        public override bool IsRoutable
        {
            get
            {
                return true;
            }
        }

        private GpiSignalDest GpiSignalDest
        {
            get
            {
                return addressAvailable;
            }
            set
            {
                addressAvailable = value;
            }
        }

        internal override ITriggerSignalDest TestEmulator
        {
            get
            {
                return this.GpiSignalDest;
            }
        }

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is GpioInputActionEventArgs;
        }

        private void PublishEditor(object outputID, GpiInputEventArgs firstLog)
        {
            ProcessActivity(firstLog);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // When disposing is false the destination is left alone, and only base.Dispose
                // runs, through finally.
                if(!disposing)
                    return;
                GpiSignalDest j = GpiSignalDest;
                if(j == null)
                    return;
                // Unsubscribing before disposing stops further events from reaching this host.
                // Clearing the property afterwards makes a repeated Dispose return at the null
                // check.
                j.DetectedActivity -= new EventHandler<GpiInputEventArgs>(PublishEditor);
                j.Dispose();
                GpiSignalDest = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

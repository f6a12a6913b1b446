/*
 * Connects one MIDI signal destination to an input action host. The constructor creates the
 * destination and subscribes to its DetectedMessage event, and each received message is passed to
 * the base class's ProcessActivity. Dispose unsubscribes and releases the destination. Only
 * MidiInputActionEventArgs settings are accepted, and the host reports itself routable.
 */
using System;
using PRIRORA.IOActionManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class StreamDictionaryDatabaseEditor : InputActionHost
    {
        private MidiSignalDest namesInstance;

        public StreamDictionaryDatabaseEditor(int outputID, InputAction.FireHandler firstLog)
            : base(firstLog)
        {
            // The destination index is outputID plus one, so outputID 0 opens 1.
            this.MidiSignalDest = new MidiSignalDest(outputID + 1);
            this.MidiSignalDest.DetectedMessage += new EventHandler<MidiInputEventArgs>(ProcessDrive);
        }

        public override bool IsRoutable
        {
            get
            {
                return true;
            }
        }

        private MidiSignalDest MidiSignalDest
        {
            get
            {
                return namesInstance;
            }
            set
            {
                namesInstance = value;
            }
        }

        internal override ITriggerSignalDest TestEmulator
        {
            get
            {
                return this.MidiSignalDest;
            }
        }

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is MidiInputActionEventArgs;
        }

        private void ProcessDrive(object outputID, MidiInputEventArgs firstLog)
        {
            ProcessActivity(firstLog);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // With disposing false, only the base class cleanup runs, through finally.
                if(!disposing)
                    return;
                MidiSignalDest j = MidiSignalDest;
                if(j == null)
                    return;
                // Detaching first stops events from reaching a host that is being torn down.
                // Nulling the property makes a second Dispose stop at the null check.
                j.DetectedMessage -= new EventHandler<MidiInputEventArgs>(ProcessDrive);
                j.Dispose();
                MidiSignalDest = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

/*
 * Wraps a MIDI input device as an input action host. The constructor opens a MidiSignalDest and
 * subscribes to its DetectedMessage event, so each detected message is passed to the base class's
 * ProcessActivity. ProcessesSettings lets the host claim only MIDI input settings, and
 * ResolveSymbol exposes the device to the base class. Dispose unhooks the event before disposing
 * the device.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.IOActionManagement;

namespace IOActionManagement
{
    // description=Responds to incoming MIDI messages

    // primary class=MidiInputAction
    internal sealed class ActivityServiceConditionSet : InputActionHost
    {
        /// <summary>
        /// The port is shifted by one before it reaches MidiSignalDest, so a midiPort of 0 opens 1.
        /// </summary>
        public ActivityServiceConditionSet(int midiPort, InputAction.FireHandler eventHandler)
            : base(eventHandler)
        {
            // create the midi session handler
            this.MidiSignalDest = new MidiSignalDest(midiPort + 1);

            // attach for incoming messages
            this.MidiSignalDest.DetectedMessage += this.ViewDialog;
        }

        #region Properties

        public override bool IsRoutable
        {
            get { return true; }
        }

        private MidiSignalDest MidiSignalDest { get; set; }

        internal override ITriggerSignalDest ResolveSymbol
        {
            get
            {
                return this.MidiSignalDest;
            }
        }

        #endregion Properties

        #region Methods

        // Allows an action host to enlist itself dynamically
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Needed")]
        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            // True only for MidiInputActionEventArgs or a subtype; null or any other settings type
            // makes the cast yield null and the result false.
            return (actionSettings as MidiInputActionEventArgs) != null;
        }

        #endregion Methods

        #region Event Handlers

        private void ViewDialog(object sender, MidiInputEventArgs signal)
        {
            // Each message is forwarded unchanged to the base class's ProcessActivity.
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
                // When finalizing, the device is left alone and only base.Dispose runs.
                if (!disposing)
                {
                    return;
                }

                var midiSignalDest = this.MidiSignalDest;
                if (midiSignalDest != null) // should never be
                {
                    // Unhooking before disposing keeps a late message from reaching a host that is
                    // being torn down.
                    midiSignalDest.DetectedMessage -= this.ViewDialog;
                    midiSignalDest.Dispose();
                    // Clearing the property makes a second Dispose skip this block.
                    MidiSignalDest = null;
                }
            }
            finally
            {
                // Runs in finally so the base cleanup happens even if disposing the device throws.
                base.Dispose(disposing);
            }
        }
        #endregion Core Implementation (Dispose Pattern)
    }
}

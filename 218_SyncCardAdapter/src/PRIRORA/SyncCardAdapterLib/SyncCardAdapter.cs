using System;
using PRIRORA.ConsoleIO;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace PRIRORA.SyncCardAdapterLib
{
    /// <summary>
    /// Class to handle all communications with a Sync Card hosted by a Surface.
    /// This means MIDI, Timecode and GPIO.
    /// </summary>
    public sealed class SyncCardAdapter : IDisposable
    {
        /// <summary>
        /// The ISyncCard object for the sync card hosted by the Surface.
        /// </summary>
        private ISyncCard syncCard;

        /// <summary>
        /// The environment object that allows us to talk to the IO Device, when it becomes available.
        /// </summary>
        private IEnvironment environment;

        /// <summary>
        /// The sync card is available to us.  When this is 'true' then we know
        /// that 'environment' is valid, because the card will not be available until
        /// after we have an environment.
        /// </summary>
        private bool syncCardAvailable;

        /// <summary>
        /// 'True' if we have already registered the routable IO that we control, with IO Device.
        /// </summary>
        private bool registeredRoutableIONotSynchronized = false;

        /// <summary>
        /// 'True' if we have been told to force the registration of the routable IO.
        /// </summary>
        private bool forceRegistrationOfRoutableIONotSynchronized = false;

        /// <summary>
        /// Do not modify 'registeredRoutableIONotSynchronized' without locking this object.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// The MIDI port IO Controller.
        /// </summary>
        private readonly Midi.MidiPort midiPort;

        /// <summary>
        /// The GPIO port IO Controller.
        /// </summary>
        private readonly global::SyncCardAdapter.GpioDrivers gpioPort;

        /// <summary>
        /// The Timecode port IO Controller. 
        /// </summary>
        private readonly global::SyncCardAdapter.TimecodePort timecodePort;

        /// <summary>
        /// The SubHostID of the sub-host that the GPIO sub-host will be registered with.
        /// </summary>
        private readonly SubHostID gpioSubHostId;

        /// <summary>
        /// The SubHostID of the sub-host that the MIDI sub-host will be registered with.
        /// </summary>
        private readonly SubHostID midiSubHostId;

        /// <summary>
        /// Our Surface ID.
        /// </summary>
        private readonly SurfaceId surfaceId;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="surfaceId">the Surface ID of the Surface that the sync card is on</param>
        /// <param name="gpioSubHostId">the SubHostID of the sub-host that the GPIO sub-host will be registered with</param>
        /// <param name="midiSubHostId">the SubHostID of the sub-host that the MIDI sub-host will be registered with</param>
        public SyncCardAdapter(SurfaceId surfaceId, SubHostID gpioSubHostId, SubHostID midiSubHostId)
        {
            this.surfaceId = surfaceId;

            this.gpioSubHostId = gpioSubHostId;
            this.midiSubHostId = midiSubHostId;

            // create the MIDI port object
            midiPort = new Midi.MidiPort(this);

            // create the GPIO port object
            gpioPort = new global::SyncCardAdapter.GpioDrivers(this);

            // create the Timecode port object
            timecodePort = new global::SyncCardAdapter.TimecodePort(GetTimecodeLocationTag(), this);
        }

        /// <summary>
        /// This is null until RegisterCard has been called.
        /// </summary>
        public ISyncCard SyncCard
        {
            get { return syncCard; }
        }

        public SurfaceId SurfaceId
        {
            get { return surfaceId; }
        }

        /// <summary>
        /// Bind to driver events.
        /// </summary>
        /// <param name="syncCard">the ISyncCard object to hook up to</param>
        public void RegisterCard(ISyncCard syncCard)
        {
            // Only one card may be bound to each adapter, because a second call would subscribe
            // the handlers twice.
            PriroraAssert.Assert(this.syncCard == null);

            this.syncCard = syncCard;

            // Card events are routed straight to the port drivers, so data can arrive on the
            // driver threads as soon as each subscription is made.
            this.syncCard.RawMidiDataArrived += midiPort.InputDriver.OnRawMidiDataArrived;
            this.syncCard.GpiInputDataArrived += gpioPort.Inputs.OnGpiInputDataReceived;
            this.syncCard.TimecodeDataArrived += timecodePort.OnTimecodeDataArrived;
            // The adapter subscribes before checking SyncCardIsDetected, so a detection that
            // happens between the two steps is still caught by the event.
            this.syncCard.SyncCardDetected += SyncCardDetected;
            // A card that was detected before binding raises no event, so the handler is called
            // here by hand.
            if (this.syncCard.SyncCardIsDetected)
                SyncCardDetected(this.syncCard, null);
        }

        /// <summary>
        /// Called when the ISyncCard tells this that it has detected a sync card
        /// </summary>
        /// <param name="sender">the ISyncCard</param>
        /// <param name="e">the event args (unused)</param>
        private void SyncCardDetected(object sender, EventArgs e)
        {
            CardDetected();
        }

        /// <summary>
        /// Inform the SyncCardAdapter that the sync card has been detected, and
        /// we may proceed accordingly.
        /// </summary>
        private void CardDetected()
        {
            // This flag is set before the registration attempt, because
            // ReadyForRouterToBeRegistered reads it when no forced registration is pending.
            syncCardAvailable = true;

            TryRegisterRoutableIO();
        }

        /// <summary>
        /// The IEnvironment object is now available, and so is the routable IO.
        /// </summary>
        public void InstallEnvironmentAndTryRegisterRoutableIO(IEnvironment environment, bool forceRegistration)
        {
            // The assertion text names the field as m_environment.
            PriroraAssert.Assert(environment != null, "m_environment != null");

            this.environment = environment;

            // Once the force flag is set it is never cleared. A false value leaves any earlier
            // force in place.
            if (forceRegistration)
                forceRegistrationOfRoutableIONotSynchronized = true;

            // Registration happens now only if the card is already detected or registration is
            // forced. Otherwise CardDetected retries it later.
            TryRegisterRoutableIO();
        }

        public void ForceRegistrationOfRoutableIO()
        {
            // Forcing makes registration skip the wait for card detection, but an environment is
            // still required.
            forceRegistrationOfRoutableIONotSynchronized = true;

            TryRegisterRoutableIO();
        }
        #region Private methods

        /// <summary>
        /// Location tag of the Timecode port, depending on the product family.
        /// </summary>
        private static string GetTimecodeLocationTag()
        {
            // Non-broadcast products label the timecode port "Internal", and broadcast products
            // label it "External".
            if (!Options.Options.IsBroadcastFamily)
                return "Internal";
            return "External";
        }

        /// <summary>
        /// Inform the IO portion of this class that the IO objects are now available.
        /// </summary>
        private void TryRegisterRoutableIO()
        {
            // This check runs outside the lock. It only decides whether to try, and the lock below
            // decides who registers.
            if (!ReadyForRouterToBeRegistered())
                return;

            // The check and the set happen together under the lock, so the ports are registered at
            // most once even when detection and forcing race.
            lock (lockObject)
            {
                // Every later call after the first registration returns here, which makes repeated
                // detection or forcing harmless.
                if (registeredRoutableIONotSynchronized)
                    return;
                // The flag is set before registration is attempted, so a registration that fails
                // is never retried.
                registeredRoutableIONotSynchronized = true;
            }

            // get sub-host to register the MIDI IOs with
            midiPort.RegisterRoutableIO(environment, SubHostLookup.Instance.GetSubHost((SubHostID)midiSubHostId));

            // get sub-host to register the GPIO IOs with
            gpioPort.Register(environment, SubHostLookup.Instance.GetSubHost((SubHostID)gpioSubHostId));
        }

        private bool ReadyForRouterToBeRegistered()
        {
            // Without an environment there is nothing to register with, whether or not
            // registration is forced.
            if (environment == null)
                return false;

            if (forceRegistrationOfRoutableIONotSynchronized)
                return true;
            return syncCardAvailable;
        }

        #endregion

        /// <summary>
        /// Inform the IO portion of this class that the sync card availability has changed
        /// </summary>
        /// <param name="environment">the IEnvironment object to use to communicate with IODE</param>
        /// <param name="syncCardAvailable">'true' if the sync card is connected, 'false' if it is not connected</param>
        public void ConfigureSyncCardIO(IEnvironment environment, bool syncCardAvailable)
        {
            PriroraAssert.Assert(environment != null);

            // The same status is applied to the MIDI port and the GPIO port. The timecode port is
            // not changed.
            NetworkStatus status = syncCardAvailable ? NetworkStatus.Online : NetworkStatus.Offline;

            midiPort.SetNetStatus(environment, SubHostLookup.Instance.GetSubHost((SubHostID)midiSubHostId), status);
            gpioPort.SetNetStatus(environment, SubHostLookup.Instance.GetSubHost(gpioSubHostId), status);
        }

        public void ResetAllGpiOutputs()
        {
            // Only the outputs are reset. GPI inputs and the MIDI port are not affected.
            gpioPort.Outputs.ResetAll();
        }

        /// <summary>
        /// Called by the top level to show sync card adapter and all associated objects.
        /// </summary>
        /// <param name="preamble"></param>
        public void Show(string preamble)
        {
            Console.WriteLine("{0}Surface ID: {1}", preamble, SurfaceId);
            Console.WriteLine("{0}Sync card registered: {1}", preamble, syncCard != null ? "Yes" : "No");
            Console.WriteLine("{0}MIDI port:", preamble);
            midiPort.Show(preamble + "  ");
            Console.WriteLine("{0}GPIO port:", preamble);
            gpioPort.Dump(preamble + "  ");
            Console.WriteLine("{0}Timecode port:", preamble);
            timecodePort.Show(preamble + "  ");
        }


        public void Dispose()
        {
            // The card event subscriptions are removed before the ports are disposed.
            if (syncCard != null)
            {
                syncCard.RawMidiDataArrived -= midiPort.InputDriver.OnRawMidiDataArrived;
                syncCard.GpiInputDataArrived -= gpioPort.Inputs.OnGpiInputDataReceived;
                syncCard.TimecodeDataArrived -= timecodePort.OnTimecodeDataArrived;
                syncCard.SyncCardDetected -= SyncCardDetected;
            }
            midiPort.Dispose();
            gpioPort.Dispose();
        }
    }
}

using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.SolraLor.Domains;

using System;
using System.Collections.Generic;
using System.Linq;

namespace LiveRecorder
{
    /// <summary>
    /// Receives either full settings or a partial set with only the changed value filled in.
    /// </summary>
    internal delegate void LiveRecorderSettingsChangedHandler(LiveRecorderSettings settings);

    /// <summary>
    /// Manages the state of a live recorder.  This object is thread-safe.
    /// </summary>
    internal class LiveRecorderHolder : HardwareObject
    {
        public LiveRecorderHolder(LiveRecorderSettingsChangedHandler settingsChangedHandler )
        {
            this.settingsChangedHandler = settingsChangedHandler;
        }

        /// <summary>
        /// Creates a recorder with the passed factory if not already created, then connects it
        /// to the passed inputs and outputs.
        /// </summary>
        public void CreateRecorder( Recorder.Factory factory, IProvidesRecorderIO recorderIO )
        {
            lock( syncRoot )
            {
                // Creation is idempotent: a second call keeps the existing recorder and its IO and
                // raises nothing.
                if( recorder != null ) return;
                recorder = factory.BuildRecorder( recorderIO );
                // Name and pending settings are applied before the change handlers are attached,
                // so this initial setup raises no per-value notifications.
                recorder.Name = recorderName;
                ApplyStoredSettings();
                recorder.RecorderNumberChanged += OnRecorderNumberChanged;
                recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
            }
            // Raised outside the lock so the handler can call back into this object without
            // holding syncRoot.
            RaiseSettingsChanged( GetSettings() );
        }

        /// <summary>
        /// Destroys the existing recorders if any.
        /// </summary>
        public void DestroyRecorder()
        {
            lock( syncRoot )
            {
                // Cleared even when no recorder exists, so settings stored before creation are
                // dropped and not applied to a later recorder.
                pendingSettings = null;
                if( recorder == null ) return;

                recorder.Dispose();
                recorder = null;
            }
        }

        /// <summary>
        /// Assigns the passed name to every recorder created from this object.
        /// </summary>
        public void SetName( string name )
        {
            // Stored before taking the lock so a recorder created later picks up the name even if
            // it is not built yet.
            recorderName = name;
            lock( syncRoot )
                if( recorder != null ) recorder.Name = recorderName;
        }

        /// <summary>
        /// Returns the settings describing the state of the existing recorders (if any).
        /// </summary>
        public LiveRecorderSettings GetSettings()
        {
            // Null means no recorder exists, not that its settings are empty.
            lock( syncRoot )
                return recorder == null
                       ? null
                       : new LiveRecorderSettings
                         {
                             RecorderNumber   = recorder.RecorderNumber,
                             RehearseModeEngaged = recorder.RehearseModeEngaged
                         };
        }

        /// <summary>
        /// Assigns the passed settings to any recorders created from this object.  Any unspecified settings are left
        /// unchanged in the recorders.  The passed settings are also retained, and any recorders subsequently created from this
        /// object will automatically have those settings assigned.
        /// </summary>
        public bool ApplySettings( LiveRecorderSettings settings )
        {
            // Settings are kept when no recorder exists and applied by CreateRecorder; the return
            // value is false in that case.
            lock( syncRoot )
            {
                pendingSettings = settings;
                return ApplyStoredSettings();
            }
        }

        /// <summary>
        /// Assigns the stored settings to the recorder owned (if any) and nullifies them.
        /// </summary>
        bool ApplyStoredSettings()
        {
            // Must be called with syncRoot held; returns true only when settings were actually
            // pushed to a recorder.
            if( recorder == null || pendingSettings == null ) return false;
            if( pendingSettings.RecorderNumber.HasValue )
                recorder.RecorderNumber = pendingSettings.RecorderNumber.Value;
            if( pendingSettings.RehearseModeEngaged.HasValue )
                recorder.RehearseModeEngaged = pendingSettings.RehearseModeEngaged.Value;
            // Cleared after one use, so later recorders get these settings only if they were
            // stored again after this point.
            pendingSettings = null;
            return true;
        }

        /// <summary>
        /// Invokes the client-state-changed handler (if any) with the passed settings.
        /// </summary>
        void RaiseSettingsChanged( LiveRecorderSettings settings ) { var handler = settingsChangedHandler; if( handler != null ) handler( settings ); }
        void OnRecorderNumberChanged( object sender, IntValueEventArgs e ) { DisposeSettingsFrom( sender, true ); }
        void OnRehearseModeEngagedChanged( object sender, BoolValueEventArgs e ) { DisposeSettingsFrom( sender, false ); }

        /// <summary>
        /// Reports only the value that changed; the other setting stays null so clients leave it
        /// unchanged.
        /// </summary>
        void DisposeSettingsFrom( object sender, bool recorderNumberChanged )
        {
            // Relies on the sender being the Recorder; the events are only attached to the
            // recorder built in CreateRecorder.
            var changedRecorder = sender as Recorder;
            RaiseSettingsChanged( recorderNumberChanged
                                  ? new LiveRecorderSettings { RecorderNumber = changedRecorder.RecorderNumber }
                                  : new LiveRecorderSettings { RehearseModeEngaged = changedRecorder.RehearseModeEngaged } );
        }


        protected override void Dispose( bool disposing )
        {
            try
            {
                if( disposing )
                {
                    // Recorder is disposed before the handler is dropped, so any notification
                    // raised during teardown still reaches it.
                    DestroyRecorder();
                    settingsChangedHandler = null;
                }
            }
            finally
            {
                base.Dispose( disposing );
            }
        }

        /// <summary>
        /// Handler for client setting changes.
        /// </summary>
        LiveRecorderSettingsChangedHandler settingsChangedHandler;

        /// <summary>
        /// Owns a recorder with the factory passed to <see cref="CreateRecorder"/>.
        /// </summary>
        Recorder recorder;

        /// <summary>
        /// If a recorder with the indicated settings exists, the settings used to create it.  If this setting
        /// object is not null, and there is no existing recorder, the recorder will be created with these settings.  Always null if there
        /// is an existing recorder.
        /// </summary>
        LiveRecorderSettings pendingSettings;

        /// <summary>
        /// The current name that should be assigned to the recorder.
        /// </summary>
        string recorderName = string.Empty;

        /// <summary>
        /// Synchronisation object
        /// </summary>
        readonly object syncRoot = new Object();
    }

    /// <summary>
    /// An implementation of <see cref="IProvidesRecorderIO"/>.
    /// </summary>
    internal class RecorderIO : HardwareObject, IProvidesRecorderIO
    {
        /// <summary>
        /// These constructor creates an instance of this class.
        /// </summary>
        public RecorderIO( SubHost audioSubHost, DeviceIOCollection deviceIO)
        {
            this.audioSubHost    = audioSubHost;
            this.deviceIO  = deviceIO;
        }

        SubHost IProvidesRecorderIO.AudioSubHost { get { return audioSubHost; } }

        /// <summary>
        /// Re-projected on each enumeration, so the recorder sees the collection's current contents
        /// rather than a snapshot.
        /// </summary>
        IEnumerable<Domain> IProvidesRecorderIO.Inputs { get { return  deviceIO.Inputs.Select( io => io.NetIO ); } }
        IEnumerable<Domain> IProvidesRecorderIO.Outputs { get { return deviceIO.Outputs.Select( io => io.NetIO ); } }

        /// <summary>
        /// An index with no IO yields null rather than an exception.
        /// </summary>
        Domain IProvidesRecorderIO.GetInput( ushort index ) { var input = deviceIO.GetInput( index ); return input == null ? null : input.NetIO; }
        Domain IProvidesRecorderIO.GetOutput( ushort index ) { var output = deviceIO.GetOutput( index ); return output == null ? null : output.NetIO;}

        readonly SubHost audioSubHost;
        readonly DeviceIOCollection deviceIO;
    }
}

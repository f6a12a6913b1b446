#define TRACE


using System;
using System.Threading;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.TempestDante.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.IO
{
    /// <summary>Provides the configured Dante ownership name and backup server state.</summary>
    public class ConfiguredOwnershipProvider : IProvidesConfiguredOwnership
    {
        /// <summary>
        /// Cached text function that holds the ownership name.
        /// </summary>
        private readonly global::AudioServer.NotifyingTextFunction _ownershipNameFunction;

        /// <summary>
        /// Cached function holding the active status of the backup server.
        /// </summary>
        private readonly FunctionViewerControl _backupServerActiveCachedFunction;

        /// <summary>
        /// Event sent when OwnershipName changes.
        /// </summary>
        private EventHandler _ownershipNameChanged;

        /// <summary>
        /// Event sent when IsActiveOwner changes.
        /// </summary>
        private EventHandler _isActiveOwnerChanged;

        /// <summary>
        /// Event sent when IsOwnershipShared changes.
        /// </summary>
        private EventHandler _isOwnershipSharedChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfiguredOwnershipProvider()
        {
            // The empty initial value means ownership starts unshared until a name is set.
            _ownershipNameFunction = new global::AudioServer.NotifyingTextFunction(
                new FunctionId(
                    "Dante.OwnershipName",
                    AssignerRegularity.PerConsole,
                    AssignerRegularityHelper.Min(AssignerRegularity.PerConsole),
                    0),
                string.Empty,
                new[]
                    {
                        "DOwN",
                        "Owner Name",
                        "Dante Ownership Name"
                    });

            _ownershipNameFunction.TextValueChanged += OnOwnershipNameValueChanged;

            // The backup-state function exists only when backup servers are supported; otherwise
            // the field stays null and IsActiveOwner must allow for that.
            if (Options.Options.SupportsBackupAudioServer)
            {
                _backupServerActiveCachedFunction = new FunctionViewerControl(
                    new NetworkFunctionId(
                        "DspConnectionPermitted",
                        AssignerRegularity.PerConsole,
                        0,
                        0,
                        AssignerFunctionLocation.AudioServer),
                    null);
                _backupServerActiveCachedFunction.ValueChanged += OnBackupServerActiveValueChanged;
            }

            RegisterCommands();
        }

        /// <summary>
        /// Handles the event sent when the name changes, by firing change events
        /// for all properties, since they can all change when the name changes.
        /// </summary>
        /// <param name="sender">Sender (cached text function)</param>
        /// <param name="ownershipName">New value of ownership</param>
        private void OnOwnershipNameValueChanged(
            object sender,
            string ownershipName)
        {
            RaiseOwnershipNameChanged();

            // Without backup-server support the shared and active states are fixed, so only the
            // name event is worth raising.
            if (!IsSharedOwnershipSupported)
                return;

            // Shared state is raised before active owner because IsActiveOwner reads
            // IsOwnershipShared.
            RaiseIsOwnershipSharedChanged();
            RaiseIsActiveOwnerChanged();
        }

        /// <summary>
        /// Handles the event sent when an IsActiveOwner value changes.
        /// </summary>
        /// <param name="sender">Sender (backup audio server is-active status function)</param>
        /// <param name="e">Event args</param>
        private void OnBackupServerActiveValueChanged(
            object sender,
            EventArgs e)
        {
            RaiseIsActiveOwnerChanged();
        }

        /// <summary>
        /// Indicates whether shared ownership is possible for this app.
        /// </summary>
        public bool IsSharedOwnershipSupported
        {
            get { return Options.Options.SupportsBackupAudioServer; }
        }

        /// <summary>
        /// Gets the ownership name. Could be empty string.
        /// </summary>
        public string OwnershipName
            => _ownershipNameFunction.CurrentTextValue?.TxtValue;

        /// <summary>
        /// Indicates whether ownership is shared.
        /// </summary>
        public bool IsOwnershipShared
        {
            get
            {
                // An empty or null name means a single owner even when sharing is supported.
                return IsSharedOwnershipSupported && !string.IsNullOrEmpty(OwnershipName);
            }
        }

        /// <summary>
        /// Indicates whether this AudioServer is the current active owner.
        /// </summary>
        public bool IsActiveOwner
        {
            get
            {
                // Only reached with sharing unsupported or an empty name; that lone owner is
                // always active.
                if (!IsOwnershipShared)
                {
                    // One owner always treated as active
                    return true;
                }

                // A missing function or a value of another type gives null here.
                var backupActiveValue = _backupServerActiveCachedFunction?.Value as LedValueEventArgs;
                // Reaching this line means sharing is supported, so with no usable value this
                // returns false: the instance is not treated as active.
                if (backupActiveValue == null)
                {
                    // If the function is not available in this version, there's no way this instance could be a backup server.
                    return !IsSharedOwnershipSupported;
                }

                // Any LED status other than On, including an unknown one, counts as not active.
                return backupActiveValue.LedStatus == LedStatus.On;
            }
        }

        #region Implementation of IProvidesConfiguredOwnership

        /// <summary>
        /// <see cref="IProvidesConfiguredOwnership.OwnershipNameChanged"/>
        /// </summary>
        public event EventHandler OwnershipNameChanged
        {
            add
            {
                var original = _ownershipNameChanged;
                EventHandler comparand;

                do
                {
                    comparand = original;

                    var result = (EventHandler)Delegate.Combine(comparand, value);
                    original = Interlocked.CompareExchange(ref _ownershipNameChanged, result, comparand);
                }
                while (original != comparand);
            }

            remove
            {
                var original = _ownershipNameChanged;
                EventHandler comparand;

                do
                {
                    comparand = original;

                    var result = (EventHandler)Delegate.Remove(comparand, value);
                    original = Interlocked.CompareExchange(ref _ownershipNameChanged, result, comparand);
                }
                while (original != comparand);
            }
        }

        /// <summary>
        /// Raise helpers read the field once, so a concurrent unsubscribe cannot turn the invoke
        /// into a null call.
        /// </summary>
        private void RaiseOwnershipNameChanged()
        {
            _ownershipNameChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// <see cref="IProvidesConfiguredOwnership.IsActiveOwnerChanged"/>
        /// </summary>
        public event EventHandler IsActiveOwnerChanged
        {
            add
            {
                var original = _isActiveOwnerChanged;
                EventHandler comparand;

                do
                {
                    comparand = original;

                    var result = (EventHandler)Delegate.Combine(comparand, value);
                    original = Interlocked.CompareExchange(ref _isActiveOwnerChanged, result, comparand);
                }
                while (original != comparand);
            }

            remove
            {
                var original = _isActiveOwnerChanged;
                EventHandler comparand;

                do
                {
                    comparand = original;

                    var result = (EventHandler)Delegate.Remove(comparand, value);
                    original = Interlocked.CompareExchange(ref _isActiveOwnerChanged, result, comparand);
                }
                while (original != comparand);
            }
        }

        private void RaiseIsActiveOwnerChanged()
        {
            _isActiveOwnerChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// <see cref="IProvidesConfiguredOwnership.IsOwnershipSharedChanged"/>
        /// </summary>
        public event EventHandler IsOwnershipSharedChanged
        {
            add
            {
                var original = _isOwnershipSharedChanged;
                EventHandler comparand;

                do
                {
                    comparand = original;

                    var result = (EventHandler)Delegate.Combine(comparand, value);
                    original = Interlocked.CompareExchange(ref _isOwnershipSharedChanged, result, comparand);
                }
                while (original != comparand);
            }

            remove
            {
                var original = _isOwnershipSharedChanged;
                EventHandler comparand;

                do
                {
                    comparand = original;

                    var result = (EventHandler)Delegate.Remove(comparand, value);
                    original = Interlocked.CompareExchange(ref _isOwnershipSharedChanged, result, comparand);
                }
                while (original != comparand);
            }
        }

        private void RaiseIsOwnershipSharedChanged()
        {
            _isOwnershipSharedChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region CmdInterp Functionality

        private void RegisterCommands()
        {
            // Adds the command under DANTE > Tempest, creating those levels if they are not there
            // yet.
            Singleton<Interp>.Instance.FindOrAddLevel("DANTE", null).FindOrAddLevel("Tempest", null)
                .AddCmd(
                    new Cmd(
                        "OwnershipName",
                        "Displays information about the TempestDante OwnershipName.",
                        OwnershipNameCommand,
                        new OptionalArgument("NewValue", "Set the Ownership Name to a new value.")));
        }

        private void OwnershipNameCommand(UserArgumentValues argumentValues)
        {
            if (_ownershipNameFunction == null)
            {
                Console.WriteLine("Invalid function.");
                return;
            }

            // Without a NewValue argument the command only prints the current name; with one it
            // sets the name first, which in turn raises the change events.
            if (argumentValues.ArgumentIsPresent("NewValue")
                && argumentValues.GetValueForArgument("NewValue", out string value))
            {
                _ownershipNameFunction.SetValue(new TextValueEventArgs(value));
            }

            Console.WriteLine("OwnershipName = " + _ownershipNameFunction.CurrentTextValue?.TxtValue);
        }

        #endregion
    }
}

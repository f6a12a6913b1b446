using System;
using PRIRORA.CmdInterp;
using PRIRORA.SystemResources;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.Settings;

namespace PRIRORA.AudioServer
{
    /// <summary>
    /// A function which keeps control of the sample rate setting.
    /// </summary>
    internal class TeltanexScope : DiskQueue<SampleRate>
    {
        /// <summary>
        /// Create a new TeltanexScope instance.
        /// </summary>
        /// <param name="name">The name of the function.</param>
        /// <param name="setting">The labels for the function.</param>
        /// <param name="value">The initial value.</param>
        /// <param name="registry">If not null, the registry that this will be added to.</param>
        /// <param name="versions">The options for this setting, or null if all allowed.</param>
        public TeltanexScope(string name, string[] setting, EnumValueEventArgs<SampleRate> value, CmdLevel registry = null, System.Collections.Generic.IEnumerable<SampleRate> versions = null)
            // Save the settings at a specific location.
            : base(name, setting, value, registry, SettingsStorageClass.SystemUtil, versions)
        {
            // If there's a file behind us, load it up now. All other function types "just work", but this doesn't, so we
            // have to do a forced load to clarify it.
            if (GenericStorage is ConsoleStorageGenericStorage theFileStorage)
                theFileStorage.ForceLoad();

            // Make sure we're in a happy state.
            RefreshHardware();
        }

        /// <summary>
        /// An event which is raised when a new value is applied.
        /// </summary>
        /// <remarks>Raised in the calling thread before the Value change is raised.</remarks>
        /// <remarks>Not raised for ValueModified, or for a store/load</remarks>
        /// <remarks>Once this event has been called on all subscribers UpdateHardware will be called and the storage system (if any), then ValueChanged.</remarks>
        public event Action filterCollection;

        /// <summary>
        /// Raises the filterCollection event.
        /// </summary>
        protected override void NewValueApplied()
        {
            // Does nothing when no handler is attached. Handlers run synchronously, before the
            // hardware and storage receive the new value.
            filterCollection?.Invoke();
        }
    }
}

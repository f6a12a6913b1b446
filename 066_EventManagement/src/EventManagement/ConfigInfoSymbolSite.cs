using System;
using ProtoBuf;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.Severity;

namespace EventManagement
{
    /// <summary>
    /// Destination host that is no longer used.
    /// </summary>
    internal class ConfigInfoSymbolSite : EventDestinationHost
    {
        #region CTOR
        /// <summary>
        /// Constructor
        /// </summary>
        [Obsolete("UserKeyTallyEventDestinationHost isn't used anymore")]
        public ConfigInfoSymbolSite()
            : base(0, 0, null)
        {
        }
        #endregion

        #region PROTECTED
        /// <summary>
        /// Debug name to be used in messages
        /// </summary>
        protected override string DebugTracableTypeName => "UserKeyTallyEventDestinationHost";

        /// <summary>
        /// Prepare
        /// </summary>
        public override void Build()
        {
            /* not needed */
        }

        /// <summary>
        /// Prepare
        /// </summary>
        protected override void Update()
        {
            /* not needed */
        }

        /// <summary>
        /// Fires when triggered
        /// </summary>
        /// <param name="forceStatusArgs">If passed in, forces the status of the destination host
        /// to whatever this is instead of its CurrentStatus</param>
        protected override void Fire(EventArgs forceStatusArgs = null)
        {
        }
        #endregion

        #region PUBLIC
        /// <summary>
        /// Configures this Event destination host from the provided memento
        /// </summary>
        /// <param name="memento">The memento to configure from</param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
        }

        /// <summary>
        /// Configures this Event destination host from the provided GalUserEventArgs
        /// </summary>
        /// <param name="args">The Event args to configure from</param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
        }

        /// <summary>
        /// Creates a memento of this EventDestinationHost from which it can be
        /// fully recreated later, using ConfigureFromMemento()
        /// </summary>
        /// <returns>The created memento</returns>
        public override EventModuleHostMemento CreateMemento()
        {
            // Callers get null here and must handle having nothing to save.
            return null;
        }

        /// <summary>
        /// Creates a GalUserEventArgs from this Event destination host from which it can be
        /// fully recreated later, using ConfigureFromEventArgs().
        /// </summary>
        /// <returns>The created GalUserEventArgs</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            // Returns null, so there are no settings to send or rebuild from.
            return null;
        }

        /// <summary>
        /// Creates a GalUserEventArgs from this Event destination host for duplication/macro recall purposes
        /// </summary>
        /// <returns>The created GalUserEventArgs</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // Also null, so duplication or macro recall gets no settings from this host.
            return null;
        }
        #endregion
        
        /// <summary>
        /// Class for serializing a UserKeyTallyEventDestinationHost
        /// </summary>
        [ProtoContract]
        public class PackageSettingsSymbolSite : EventDestinationHostMemento
        {
            /// <summary>
            /// Gets if the module is enabled or not.
            /// </summary>
            [ProtoMember(1)]
            private readonly int windowEnabled;

            /// <summary>
            /// Default
            /// </summary>
            public PackageSettingsSymbolSite()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="optionsCache">The load event.</param>
            /// <param name="isEnabled">If the module is enabled.</param>
            public PackageSettingsSymbolSite(int activeSession, int parentLock, int optionsCache) : base(activeSession, parentLock)
            {
                // Kept under tag 1 so that saved data holding this memento still deserializes.
                windowEnabled = optionsCache;
            }

            /// <summary>
            /// Exposes the stored tag 1 value.
            /// </summary>
            public int RemoveFile => windowEnabled;
        }
    }
}

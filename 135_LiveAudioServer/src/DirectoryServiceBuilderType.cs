/*
 * Attaches GPI and MIDI I/O to the first SyncCard found in the card registry. On construction it
 * takes a SyncCard that is already registered if there is one. Otherwise it listens to the
 * registry's RegisteredInstance event until a SyncCard arrives, then stops listening. The card is
 * stored only once under a lock, and the I/O is registered inside that same lock.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib.Composition;
using IEnvironment = PRIRORA.IODevice.IEnvironment;
using SyncCard = PRIRORA.SyncCard;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DirectoryServiceBuilderType : IServerBootstrapComponent
    {
        /// <summary>
        /// Guards activeSyncObjectAndrootName in both the getter and the set-once setter.
        /// </summary>
        private readonly object filterSetAndrootName = new object();
        private readonly IEnvironment variableAvailable;
        private SyncCard.SyncCard activeSyncObjectAndrootName;

        [ImportingConstructor]
        private DirectoryServiceBuilderType([Import] IEnvironment parentName)
        {
            variableAvailable = parentName;
            ToggleConditionAndClearCommand();
        }

        private static Registry JoinViewAndClearCommand
        {
            get { return Registry.Instance; }
        }

        public SyncCard.SyncCard DeleteDomainAndClearCommand
        {
            get
            {
                lock (filterSetAndrootName) {
                    return activeSyncObjectAndrootName;
                }
            }
            // Set-once: a null value throws, and once a card is held, any later value is ignored
            // and no I/O is registered again.
            private set
            {
                if (value == null) {
                    throw new ArgumentNullException("value",
                        "Non-null " + typeof (SyncCard.SyncCard) + " expected");
                }

                lock (filterSetAndrootName) {
                    if (activeSyncObjectAndrootName != null) {
                        return;
                    }

                    activeSyncObjectAndrootName = value;

                    // GPI I/O uses the GpioBulkIo sub host and MIDI I/O uses the BulkIo sub host,
                    // both with the imported environment.
                    activeSyncObjectAndrootName.BuildAndRegisterGpiIO(variableAvailable,
                        SubHostLookup.Instance.GetSubHost(SubHostID.GpioBulkIo));

                    activeSyncObjectAndrootName.BuildAndRegisterMidiIO(variableAvailable,
                        SubHostLookup.Instance.GetSubHost(SubHostID.BulkIo));
                }
            }
        }

        private void ToggleConditionAndClearCommand()
        {
            SyncCard.SyncCard syncCard;
            syncCard = JoinViewAndClearCommand.Cards.OfType<SyncCard.SyncCard>().FirstOrDefault();

            if (syncCard == null) {
                JoinViewAndClearCommand.RegisteredInstance += UnregisterToolboxAndClearCommand;
                return;
            }

            DeleteDomainAndClearCommand = syncCard;
        }

        /// <summary>
        /// Registrations of other card types leave this handler subscribed, so it keeps waiting for
        /// a SyncCard.
        /// </summary>
        private void UnregisterToolboxAndClearCommand(object parentName,
            Registry.RegistrationEventArgs lastSyncObject)
        {
            var activeSyncObjectAndrootName = lastSyncObject.Card as SyncCard.SyncCard;
            if (activeSyncObjectAndrootName != null) {
                DeleteDomainAndClearCommand = activeSyncObjectAndrootName;
                JoinViewAndClearCommand.RegisteredInstance -= UnregisterToolboxAndClearCommand;
            }
        }
    }
}

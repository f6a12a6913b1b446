/*
 * Sets I/O names, port-to-host-range associations and per-card connection statuses according to
 * the current console model. GenerateSelection switches on
 * Singleton<Assistant>.Instance.CloseComponentAndTestStream: None does nothing, Compact and
 * Standard pass false to the refresh and configure calls, and Large and ExtraLarge pass true. Each
 * model also picks its own connection-state table from Singleton<ServerEventArgs>.
 * UpdateConnectionStatuses then walks the three regularities, reads each card's state from that
 * table and hands it to the setter that GetConnectionStatusSetter chooses.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using AudioServer;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export (typeof (SymbolContextStubLoader))]
    internal class IOConnectionStatusInitializer : TemplateList, SymbolContextStubLoader
    {
        private InternalIODriver internalIODriver;

        public IOConnectionStatusInitializer()
        {
        }

        /// <summary>
        /// Filled by MEF property injection after the parameterless constructor runs, so it is
        /// still null inside the constructor.
        /// </summary>
        [Import]
        private InternalIODriver InternalIODriver
        {
            get
            {
                return internalIODriver;
            }
            set
            {
                internalIODriver = value;
            }
        }

        /// <summary>
        /// These three are the only regularities GetConnectionStatusSetter accepts, so adding one
        /// here without a matching case there makes UpdateConnectionStatuses throw
        /// ArgumentException.
        /// </summary>
        public static IEnumerable<AssignerRegularity> Regularities
        {
            get
            {
                yield return AssignerRegularity.InternalIOSettings;
                yield return AssignerRegularity.PrimaryMadiPort;
                yield return AssignerRegularity.SecondaryMadiPort;
            }
        }

        /// <summary>
        /// Resolved through the base FreeConditionAndTestStream on every access rather than cached
        /// in a field.
        /// </summary>
        private GlobalMadiBufferCardsController MadiBufferCardsController
        {
            get
            {
                return FreeConditionAndTestStream<GlobalMadiBufferCardsController>();
            }
        }

        private GlobalMadiOnBlacklightController MadiOnBlacklightController
        {
            get
            {
                return FreeConditionAndTestStream<GlobalMadiOnBlacklightController>();
            }
        }

        protected override void GenerateSelection()
        {
            // Any model value outside the five listed cases throws ArgumentOutOfRangeException.
            switch (Singleton<Assistant>.Instance.CloseComponentAndTestStream)
            {
                case Model.None:
                    break;
                case Model.Compact:
                    // Compact and Standard make identical calls and differ only in the state table
                    // passed on.
                    InternalIODriver.RefreshIONames (false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges (false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges (false);
                    UpdateConnectionStatuses (Singleton<ServerEventArgs>.Instance.CopyMethodAndTestStream);
                    break;
                case Model.Standard:
                    InternalIODriver.RefreshIONames (false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges (false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges (false);
                    UpdateConnectionStatuses (Singleton<ServerEventArgs>.Instance.EnablePageAndTestStream);
                    break;
                case Model.Large:
                    // Large and ExtraLarge pass true to all three calls and differ only in the
                    // state table.
                    InternalIODriver.RefreshIONames (true);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges (true);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges (true);
                    UpdateConnectionStatuses (Singleton<ServerEventArgs>.Instance.DisconnectReferenceAndTestStream);
                    break;
                case Model.ExtraLarge:
                    InternalIODriver.RefreshIONames (true);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges (true);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges (true);
                    UpdateConnectionStatuses (Singleton<ServerEventArgs>.Instance.PublishNetworkAndTestStream);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// For every regularity, asks the table for the state of each card id from AllRegulars and
        /// forwards it to that regularity's setter.
        /// </summary>
        private void UpdateConnectionStatuses (MemoryStack connectionStates)
        {
            foreach (AssignerRegularity regularity in Regularities)
            {
                ISetsConnectionStatus<int> setsConnectionStatus = GetConnectionStatusSetter (regularity);
                foreach (int cardId in regularity.AllRegulars())
                {
                    bool connectionStatus = connectionStates.DetachBookmark (regularity, cardId);
                    // Card ids are one-based and setter indexes zero-based: for example, card 3 is
                    // set at index 2.
                    setsConnectionStatus.SetConnectionStatus (cardId - 1, connectionStatus);
                }
            }
        }

        /// <summary>
        /// Maps each regularity to the object that owns its connection statuses; any regularity
        /// other than these three throws ArgumentException.
        /// </summary>
        public ISetsConnectionStatus<int> GetConnectionStatusSetter (AssignerRegularity assignerRegularity)
        {
            AssignerRegularity regularity = assignerRegularity;
            switch (regularity)
            {
                case AssignerRegularity.InternalIOSettings:
                    return InternalIODriver;
                case AssignerRegularity.PrimaryMadiPort:
                    return MadiBufferCardsController;
                case AssignerRegularity.SecondaryMadiPort:
                    return MadiOnBlacklightController;
                default:
                    throw new System.ArgumentException ("Invalid regularity", "regularity");
            }
        }
    }
}

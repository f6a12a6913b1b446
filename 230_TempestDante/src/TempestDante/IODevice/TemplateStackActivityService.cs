/*
 * Shared MEF part exported both as itself and as BookmarkAttributeActivityService; it stores the
 * Client passed to UnregisterPartition and exposes it through RegisterNetwork, alongside the
 * imported ProcessSetActivityService.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.ConMon;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    [Export]
    [Export(typeof (BookmarkAttributeActivityService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TemplateStackActivityService : BookmarkAttributeActivityService
    {
        /// <summary>
        /// Filled by MEF field injection after construction.
        /// </summary>
        [Import] private ProcessSetActivityService processSet;
        private Client client;

        void BookmarkAttributeActivityService.UnregisterPartition(Client conMonClient)
        {
            client = conMonClient;
        }

        /// <summary>
        /// Returns null until UnregisterPartition has been called.
        /// </summary>
        public Client RegisterNetwork
        {
            get
            {
                return client;
            }
        }

        public ProcessSetActivityService AllocateTemplate
        {
            get
            {
                return processSet;
            }
        }
    }
}

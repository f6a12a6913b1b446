/*
 * Registers a ListSources command on the given level that tabulates the source modules of one
 * event, looked up by unique id each time the command runs.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;

using PRIRORA.EventManagement;


namespace EventManagement
{
    internal class RegistryConverterDirectoryManager : FunctionFactoryDirectoryManager<EventSource, EventSourceType>
    {
        private const string CommandName = "ListSources";
        private const string CommandDescription = "List Event Sources in the Event.";


        public RegistryConverterDirectoryManager(CmdLevel level, int eventUid)
            : base(CommandName, CommandDescription, level, eventUid)
        {
        }


        /// <summary>
        /// Yields null when no event has this uid, and the base Execute reports that case as an
        /// error.
        /// </summary>
        protected override LineOptionsDirectoryManager<EventSourceType, EventSource> Modules
            => Singleton<EventManager>.Instance.FindEventByUniqueId(eventUid)?.SourceManager;
    }
}

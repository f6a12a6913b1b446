/*
 * Registers a ListDests command on the given level that tabulates the destination modules of one
 * event, looked up by unique id each time the command runs.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;

using PRIRORA.EventManagement;


namespace EventManagement
{
    internal class EditorDirectoryManager : FunctionFactoryDirectoryManager<EventDestination, EventDestinationType>
    {
        private const string CommandName = "ListDests";
        private const string CommandDescription = "List Event Destinations in the Event.";


        public EditorDirectoryManager(CmdLevel level, int eventUid)
            : base(CommandName, CommandDescription, level, eventUid)
        {
        }


        /// <summary>
        /// Yields null when no event has this uid, and the base Execute reports that case as an
        /// error.
        /// </summary>
        protected override LineOptionsDirectoryManager<EventDestinationType, EventDestination> Modules
            => Singleton<EventManager>.Instance.FindEventByUniqueId(eventUid)?.DestinationManager;
    }
}

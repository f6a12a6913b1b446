/*
 * Provides an abstract command level bound to one event and one module by their unique ids, which
 * subclasses complete by supplying a module collection.
 */
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.Events;

using PRIRORA.EventManagement;


namespace EventManagement
{
    internal abstract class BookmarkResolverDirectoryManager<TModule, TType> : CmdLevel where TModule : EventModule<TType>
    {
        private readonly int eventUid;
        private readonly int moduleUid;


        internal BookmarkResolverDirectoryManager(string name, string description, int eventUid, int moduleUid)
            : base(name, description)
        {
            this.eventUid = eventUid;
            this.moduleUid = moduleUid;
        }


        /// <summary>
        /// Subclasses return the collection of modules this level works on.
        /// </summary>
        protected abstract LineOptionsDirectoryManager<TType, TModule> Modules
        {
            get;
        }
    }
}

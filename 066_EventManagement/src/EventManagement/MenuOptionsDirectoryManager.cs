/*
 * Creates the command level for one event, named E plus its index, so index 2 gives "E2". It fills
 * the level with select, delete, rename, list-sources and list-destinations commands.
 */
using PRIRORA.CmdInterp;


namespace EventManagement
{
    internal class MenuOptionsDirectoryManager : CmdLevel
    {
        private readonly int eventUid;


        internal MenuOptionsDirectoryManager(int eventIndex, int eventUid)
            : base(string.Format("E{0}", eventIndex), string.Format("Commands for Event {0} ({1})", eventIndex, eventUid))
        {
            this.eventUid = eventUid;

            // The objects are not kept; each constructor registers its command on this level.
            new ViewListDirectoryManager(this, eventUid);
            new FileSerializerDirectoryManager(this, eventUid);
            new XmlFileInfoDirectoryManager(this, eventUid);
            new RegistryConverterDirectoryManager(this, eventUid);
            new EditorDirectoryManager(this, eventUid);
        }
    }
}

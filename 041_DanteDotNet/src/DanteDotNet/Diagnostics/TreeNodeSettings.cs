/*
 * Is exported through MEF as an ICommand, so a composition container can find it without a direct
 * reference. It builds one "Domains" command level holding eleven commands, including Disconnect.
 * AddToLevel then hands that same prebuilt level to any level it is given.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    internal sealed class TreeNodeSettings : ICommand
    {
        private readonly CmdLevel sessionCollection;

        public TreeNodeSettings()
        {
            sessionCollection = new CmdLevel(@"Domains", @"Domains commands");
            // Each command object exists only long enough to read its Cmd definition; the level
            // keeps just that definition.
            sessionCollection.AddCmd(new ComponentSettings().Cmd);
            sessionCollection.AddCmd(new VectorType().Cmd);
            sessionCollection.AddCmd(new DeviceProvider().Cmd);
            sessionCollection.AddCmd(new SelectionToken().Cmd);
            sessionCollection.AddCmd(new MemoryEditor().Cmd);
            sessionCollection.AddCmd(new ComponentAttribute().Cmd);
            sessionCollection.AddCmd(new MenuItemCollection().Cmd);
            sessionCollection.AddCmd(new AddinResolver().Cmd);
            sessionCollection.AddCmd(new ActionSerializer().Cmd);
            sessionCollection.AddCmd(new XmlFileQueue().Cmd);
            sessionCollection.AddCmd(new ResourceStream().Cmd);
        }

        #region ICommand Members

        /// <summary>
        ///     Add our commands to the supplied command level and sublevel
        /// </summary>
        /// <param name="level">The command level</param>
        public void AddToLevel(CmdLevel level)
        {
            // The whole Domains level is added as a single entry. Every call reuses the instance
            // built in the constructor.
            level.AddCmd(sessionCollection);
        }
        #endregion // ICommand Members
    }
}

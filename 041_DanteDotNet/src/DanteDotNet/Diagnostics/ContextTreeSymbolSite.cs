/*
 * Builds a "Domains" command level once, in the constructor, by adding the command of each of
 * eleven domain command objects, and exposes it as an ICommand through the MEF export. A host
 * calls AddToLevel to place that level, with all its commands, under one of its own levels.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // ReSharper disable once InconsistentNaming
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.ICommand))]
    internal sealed class ContextTreeSymbolSite : PRIRORA.DanteDotNet.Diagnostics.ICommand
    {
        private readonly CmdLevel domainsLevel;
        public ContextTreeSymbolSite()
        {
            domainsLevel = new CmdLevel("Domains", "Domains commands");

            domainsLevel.AddCmd(new OptionsTypeSymbolSite().Cmd);
            domainsLevel.AddCmd(new PluginFactorySymbolSite().Cmd);
            domainsLevel.AddCmd(new DialogStackSymbolSite().Cmd);
            domainsLevel.AddCmd(new PathOptionsSymbolSite().Cmd);
            domainsLevel.AddCmd(new BookmarkEventArgsSymbolSite().Cmd);
            domainsLevel.AddCmd(new DriveManagerSymbolSite().Cmd);
            domainsLevel.AddCmd(new XmlFileManagerSymbolSite().Cmd);
            domainsLevel.AddCmd(new ResourceTableSymbolSite().Cmd);
            domainsLevel.AddCmd(new ReferenceEventArgsSymbolSite().Cmd);
            domainsLevel.AddCmd(new DialogScopeSymbolSite().Cmd);
            domainsLevel.AddCmd(new AddinInfoSymbolSite().Cmd);
        }

        /// <summary>
        /// The level passed in receives the single level built in the constructor; no new commands
        /// are created here.
        /// </summary>
        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(domainsLevel);
        }
    }
}

/*
 * Maps each OutlineSite key to the argument name and help text of the parameter command. Extension
 * methods return either the name alone or a StubInfo or FunctionLayout descriptor built from the
 * same entry. Every lookup uses the dictionary indexer, so a site without an entry throws
 * KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using StreamResolver;

namespace PRIRORA.IODevice
{
    public static class EditorSet
    {
        /// <summary>
        /// The setters are internal, so only this assembly can fill in entries.
        /// </summary>
        public struct AddinEventArgs
        {
            public string Name { get; internal set; }
            public string Help { get; internal set; }
        }
        /// <summary>
        /// The ioStyle help text is built from the names of the IoSlotId enum, so it follows that
        /// enum's members.
        /// </summary>
        static readonly Dictionary<OutlineSite, AddinEventArgs> entries = new Dictionary<OutlineSite, AddinEventArgs>
        {
            {OutlineSite.queryID, new AddinEventArgs {Name = "deviceIOName", Help = "Name of the family of I/O within which the parameter is located."}},
            {OutlineSite.activeFont, new AddinEventArgs {Name = "ioStyle", Help = ClientAspectToken.ReduceSelection(Enum.GetNames(typeof(IoSlotId)), false)}},
            {OutlineSite.sessionCache, new AddinEventArgs {Name = "ioNumber", Help = "1-based number of the device I/O."}},
            {OutlineSite.uriHandle, new AddinEventArgs {Name = "paramName", Help = "Name of the parameter."}},
            {OutlineSite.pathCache, new AddinEventArgs {Name = "value", Help = "Value to set the identified parameter to."}},
        }; 
        /// <summary>
        /// MenuItemResolver uses the returned name as the argument key when reading command
        /// arguments.
        /// </summary>
        public static string AttachFile(this OutlineSite site)
        {
            return entries[site].Name;
        }
        /// <summary>
        /// MenuItemResolver uses this for the first three command arguments and PublishClient for
        /// the last two.
        /// </summary>
        public static StubInfo ReduceSelection(this OutlineSite site)
        {
            var entry = entries[site];
            return new StubInfo(entry.Name, entry.Help);
        }
        public static FunctionLayout PublishClient(this OutlineSite site)
        {
            var entry = entries[site];
            return new FunctionLayout(entry.Name, entry.Help);
        }
    }
}

/*
 * Assembles the ProcessUtil command group: Show is always added, and Write only when
 * ProcessUtil.BuildSymbol is true.
 */
namespace PRIRORA.Diagnostics
{
    public static class XmlFileSite
    {
        public static PRIRORA.CmdInterp.TemplateQueue UnregisterMemory()
        {
            var commands = new PRIRORA.CmdInterp.DatabaseDictionary("ProcessUtil", "Commands that interrogate environmental settings such as those of ProcessUtil.");
            commands.ResolvePackage(new SelectionService().UncheckSymbol);
            // The flag is read once, when the group is built.
            if (PRIRORA.UtilsLib.ProcessUtil.BuildSymbol)
            {
                commands.ResolvePackage(new BitmapSerializer().RemoveToolbox);

            }
            return commands;
        }
    }
}

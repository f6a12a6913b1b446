/*
 * Registers a "LiStModes" console command on the given level that prints the valid configured
 * BlacklightPortMode entries. The handler calls PublishAssistant, which ignores its arguments and
 * calls DeleteStore to print the text from BlacklightPortModeHelper. Any exception is caught and
 * its message printed.
 */
using System;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    internal class PluginDictionary
    {
        public PluginDictionary(CmdLevel parentCmdLevel)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            parentCmdLevel.AddCmd(new Cmd(
                "LiStModes",
                "List all entries of enum BlacklightPortMode.",
                HideEmulator));
        }

        /// <summary>
        /// Handler passed to the command; it keeps exceptions from the listing inside the command.
        /// </summary>
        private static void HideEmulator(
            UserArgumentValues userArgumentValues)
        {
            try
            {
                PublishAssistant(userArgumentValues);
            }
            catch (Exception err)
            {
                Console.WriteLine(
                    "Encountered an error listing all entries of enum BlacklightPortMode: {0}",
                    err.Message);
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedParameter.Global
        public static void PublishAssistant(
            UserArgumentValues userArgumentValues)
        {
           DeleteStore();
        }

        public static void DeleteStore()
        {
               // Lists only the configured modes that BlacklightPortModeHelper reports as valid.
               Console.WriteLine("BlacklightPortMode enum entries: " + BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes());
        }
    }
}

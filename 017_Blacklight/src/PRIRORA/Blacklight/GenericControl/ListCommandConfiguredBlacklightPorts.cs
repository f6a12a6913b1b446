/*
 * Registers a LiStModes console command that prints the configured BlacklightPortMode entries
 * BlacklightPortModeHelper reports as valid. The handler catches any exception and prints its
 * message on the console instead of letting it propagate.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using System;
    using UtilsLib;
    using PRIRORA.CmdInterp;
    using ConsoleIO;

    internal class ListCommandConfiguredBlacklightPorts
    {
        public ListCommandConfiguredBlacklightPorts(CmdLevel parentCmdLevel)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            parentCmdLevel.AddCmd(new Cmd("LiStModes", "List all entries of enum BlacklightPortMode.", CmdArgsDelegateForEnumerate));
        }

        private static void CmdArgsDelegateForEnumerate(UserArgumentValues commandLineArguments)
        {
            try
            {
                EnumerateBlacklightPortModes(commandLineArguments);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error listing all entries of enum BlacklightPortMode: {0}", ex.Message);
            }
        }

        public static void EnumerateBlacklightPortModes(UserArgumentValues commandLineArguments)
        {
            DoEnumeration();
        }

        public static void DoEnumeration()
        {
            // Prints the same set of modes that SparrowPortModeController's Set command checks a
            // new mode against.
            Console.WriteLine("BlacklightPortMode enum entries: " + BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes());
        }
    }
}

/*
 * Registers a LiStModes console command that prints the PhysicalPortMode entries
 * BlacklightPortModeHelper reports as valid. The handler catches any exception and prints its
 * message on the console instead of letting it propagate.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using System;
    using UtilsLib;
    using PRIRORA.CmdInterp;
    using ConsoleIO;

    internal class ListCommandPhysicalPortMode
    {
        public ListCommandPhysicalPortMode(CmdLevel parentCmdLevel)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            parentCmdLevel.AddCmd(new Cmd("LiStModes", "List all entries of enum PhysicalPortMode.", CmdArgsDelegateForEnumerate));
        }

        private static void CmdArgsDelegateForEnumerate(UserArgumentValues commandLineArguments)
        {
            try
            {
                EnumeratePhysicalPortModes(commandLineArguments);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error listing all entries of enum PhysicalPortModes: {0}", ex.Message);
            }
        }

        public static void EnumeratePhysicalPortModes(UserArgumentValues commandLineArguments)
        {
            DoEnumeration();
        }

        public static void DoEnumeration()
        {
            // Prints the same set of modes that SparrowPortTypeController's Set command checks a
            // new mode against.
            Console.WriteLine("Valid PhysicalPortMode enum entries: " + BlacklightPortModeHelper.DisplayValidPhysicalPortModes());
        }
    }
}

namespace Blacklight.GenericControl
{
    using System;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides console support to list valid <see cref="PRIRORA.NetworkTypes.IODevice.PhysicalPortMode"/> values.
    /// </summary>
    internal class FileLayout
    {
        /// <summary>Initializes a new instance of the <see cref="FileLayout"/> class.</summary>
        public FileLayout(CmdLevel parentCmdLevel)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            // The command is matched with the case of its name as shown.
            parentCmdLevel.AddCmd(
                new Cmd(
                    "LiStModes",
                    "List all entries of enum PhysicalPortMode.",
                    OnListCmd));
        }

        private static void OnListCmd(UserArgumentValues userArgumentValues)
        {
            try
            {
                OnList(userArgumentValues);
            }
            catch (Exception e)
            {
                // Any failure is reported on the console instead of being propagated.
                Console.WriteLine("Encountered an error listing all entries of enum PhysicalPortModes: {0}", e.Message);
            }
        }

        /// <summary>Method to list enum values for application.</summary>
        public static void OnList(UserArgumentValues userArgumentValues)
        {
            ListPhysicalPortModeEntries();
        }

        /// <summary>Method to list all entries for enum PhysicalPortMode.</summary>
        public static void ListPhysicalPortModeEntries()
        {
            Console.WriteLine(
                "Valid PhysicalPortMode enum entries: "
                + BlacklightPortModeHelper.DisplayValidPhysicalPortModes());
        }
    }
}

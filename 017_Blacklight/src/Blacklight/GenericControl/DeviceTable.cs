namespace Blacklight.GenericControl
{
    using System;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides console support to list valid <see cref="PRIRORA.NetworkTypes.IODevice.BlacklightPortMode"/> values.
    /// </summary>
    internal class DeviceTable
    {
        /// <summary>Initializes a new instance of the <see cref="DeviceTable"/> class.</summary>
        public DeviceTable(CmdLevel parentCmdLevel)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            // The command is matched with the case of its name as shown.
            parentCmdLevel.AddCmd(
                new Cmd(
                    "LiStModes",
                    "List all entries of enum BlacklightPortMode.",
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
                // Any failure is reported on the console rather than propagated to the command
                // interpreter.
                Console.WriteLine("Encountered an error listing all entries of enum BlacklightPortMode: {0}", e.Message);
            }
        }

        /// <summary>Method to list enum values for application.</summary>
        public static void OnList(UserArgumentValues userArgumentValues)
        {
            // The arguments are ignored; the listing takes no parameters.
            ListBlacklightPortModeEntries();
        }

        /// <summary>Method to list enum values for application..</summary>
        public static void ListBlacklightPortModeEntries()
        {
            Console.WriteLine(
                "BlacklightPortMode enum entries: "
                + BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes());
        }
    }
}

/*
 * Adds a ConMon command, named by the public constant propStoreList, that prints the names of all
 * ChannelDirection enum members on one line.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    class PluginLoaderSymbolSite : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        public const string propStoreList = "PDIRections";


        public PluginLoaderSymbolSite()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(propStoreList, "Print valid channel directions", JoinEditor);
            }
        }

        public static void JoinEditor()
        {
            // Enum.GetNames returns the names in order of their underlying values, so the output
            // follows the enum's numeric order rather than declaration order.
            Console.WriteLine("ConMon channel directions: " + Enum.GetNames(typeof(ChannelDirection)).AsString(false, true, " "));
        }
    }
}

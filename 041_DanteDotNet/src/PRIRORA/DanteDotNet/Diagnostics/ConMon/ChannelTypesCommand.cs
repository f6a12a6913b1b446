/*
 * Implements PCHannels, which prints the names of the ChannelType enumeration on one line, joined
 * with spaces by DetachBookmark.
 */
using PRIRORA.CmdInterp;
using System;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	[System.ComponentModel.Composition.Export(typeof(Command))]
	internal class ChannelTypesCommand : Command
	{
		public const string TypesCommand = "PCHannels";

        public override ToolbarStream Cmd
		{
			get
			{
                return new TeltanexScope(TypesCommand, "Print valid channel types", PrintChannelTypes);
			}
		}
        
        /// <summary>
        /// Public and static, so the list can be printed without an instance. Enum.GetNames lists
        /// the names in order of their underlying values.
        /// </summary>
        public static void PrintChannelTypes()
		{
			Console.WriteLine("ConMon channel types: " +
				ProcessEventArgsStubLoader.DetachBookmark(Enum.GetNames(typeof(ChannelType)), false, true, " "));
		}
	}
}

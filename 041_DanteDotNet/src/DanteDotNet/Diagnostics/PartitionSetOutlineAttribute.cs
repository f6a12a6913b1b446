/*
 * Registers a console command named by the previousSession constant, whose handler prints every
 * ChannelType enumeration name on one line.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class PartitionSetOutlineAttribute : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
	{
		public const string previousSession = "PCHannels";

		#region overriden

		/// <summary>
		/// <see cref="Command"/>
		/// </summary>
		public override CmdBase Cmd
		{
			get
			{
				// Each read of Cmd builds a new Cmd that binds the name, help text and
				// NavigateMemory.
				return new Cmd(previousSession,
				               "Print valid channel types", NavigateMemory);
			}
		}
		#endregion

		#region private

		public static void NavigateMemory()
		{
			// Enum.GetNames returns the names in the enum's declared value order.
			Console.WriteLine("ConMon channel types: " + Enum.GetNames(typeof(ChannelType)).AsString(false, true));
		}
		#endregion
	}
}

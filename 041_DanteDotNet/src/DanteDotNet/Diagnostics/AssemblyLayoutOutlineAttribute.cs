/*
 * Registers a console command named by the firstVersion constant, whose handler prints every
 * ChannelDirection enumeration name on one line.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class AssemblyLayoutOutlineAttribute : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
	{
		public const string firstVersion = "PDIRections";

		#region overriden

		/// <summary>
		/// <see cref="Command"/>
		/// </summary>
		public override CmdBase Cmd
		{
			get
			{
				// Each read of Cmd builds a new Cmd that binds the name, help text and
				// UncheckProject.
				return new Cmd(firstVersion,
				               "Print valid channel directions", UncheckProject);
			}
		}
		#endregion

		#region private

		public static void UncheckProject()
		{
			// Enum.GetNames returns the names in the enum's declared value order.
			Console.WriteLine("ConMon channel directions: " + Enum.GetNames(typeof(SolteRen.ConMon.ChannelDirection)).AsString(false, true));
		}
		#endregion
	}
}

using AudioEngine;
using PRIRORA.TalbeVik.IO;
using System.ComponentModel.Composition;

namespace ConsoleIO
{
	/// <summary>
	/// Provides information about the MCP017 to command interpreter plugins.
	/// </summary>
	/// <remarks>
	/// <para>Exports itself as <see cref="IHasMidiControllers">IHasMidiControllers</see>.</para>
	/// </remarks>
	[Export(typeof(IHasMidiControllers))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ToolboxInfo : IHasMidiControllers
	{
		/// <summary>
		/// Parameter-less constructor.
		/// </summary>
		public ToolboxInfo()
		{
		}

		/// <summary>
		/// The button number is passed straight through; any range check lies in PrintAspect.
		/// </summary>
		MidiController IHasMidiControllers.GetMidiController(int button)
		{
			return GroupToken.DisableDrive.PrintAspect(button);
		}
	}
}

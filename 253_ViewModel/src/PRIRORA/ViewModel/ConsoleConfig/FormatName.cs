/*
 * Enumerates audio channel formats, each tagged with a Description attribute giving its display
 * text.
 */
using System.ComponentModel;

namespace PRIRORA.ViewModel.ConsoleConfig
{
	/// <summary>
	/// Name of the format
	/// </summary>
	public enum FormatName
	{
		[Description("Mono")]
		Mono,

		[Description("Stereo")]
		Stereo,

		[Description("LCR")]
		LCR,

		[Description("4.0")]
		FourNought,

		[Description("5.1")]
		FiveOne,
	}
}

using System.ComponentModel;

namespace PRIRORA.ViewModel.ConsoleConfig
{
	/// <summary>
	/// Path type
	/// </summary>
	public enum PathTypeName
	{
		/// <summary>
		/// Channels
		/// </summary>
		[Description("Channels")]
		Channel,

		/// <summary>
		/// Stems
		/// </summary>
		[Description("Stems")]
		Stem,

		/// <summary>
		/// Aux
		/// </summary>
		[Description("Auxiliaries")]
		Aux,

		/// <summary>
		/// Master
		/// </summary>
		[Description("Masters")]
		Master,

		/// <summary>
		/// Dry Channels
		/// </summary>
		[Description("Dry Channels")]
		DryChannel,

		/// <summary>
		/// Dry Stems
		/// </summary>
		[Description("Dry Stems")]
		DryStem,

		/// <summary>
		/// Dry Aux
		/// </summary>
		[Description("Dry Auxiliaries")]
		DryAux,

		/// <summary>
		/// Dry Master
		/// </summary>
		[Description("Dry Masters")]
		DryMaster,

		/// <summary>
		/// VCA
		/// </summary>
		[Description("VCAs")]
		VCA,

		/// <summary>
		/// Solo+PFL
		/// </summary>
		[Description("Solo/Monitor Channels")]
		SoloChannel,

		/// <summary>
		/// OSC control paths (the count-driven type the OSC console loads, as VCAs)
		/// </summary>
		[Description("OSC Paths")]
		Osc,

		/// <summary>
		/// Matrix outputs (the paths the matrices draw their outputs from)
		/// </summary>
		[Description("Matrix Outputs")]
		MatrixOutputs,
	}
}

namespace PRIRORA.Effects.ViewModels.Tools
{
	/// <summary>
	/// The down mixer's meter count and the labels of its routing ports. No file held it: written from
	/// its caller, <see cref="DownMixerViewModel"/> (eight input and eight output ports, a meter per port;
	/// a side offset is appended to a stereo pair's port name).
	/// </summary>
	public static class AssignConstants
	{
		/// <summary>The number of meters the down mixer makes, one per routing port.</summary>
		public const int MAX_METERS = 8;

		/// <summary>Routing port labels.</summary>
		public static class Ports
		{
			public const string LEFT = "L";
			public const string RIGHT = "R";
			public const string CENTRE = "C";
			public const string LEFT_SUR = "Ls";
			public const string RIGHT_SUR = "Rs";
			public const string TONE = "Tone";
			public const string TB_BUS = "TB";
			public const string MONO = "Mono";
			public const string STEREO = "Stereo";
			public const string UNUSED = "Unused";
			public const string LEFT_OFFSET = " L";
			public const string RIGHT_OFFSET = " R";
		}
	}
}

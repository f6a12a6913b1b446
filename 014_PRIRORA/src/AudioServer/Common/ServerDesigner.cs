/*
 * Configures the shared PackageStack base for pan width: a range of -100 to 100, width display and
 * legends, the width parameter paired with left-right, and an AddinQueue built from
 * XyPanner.LimitWidth. The constructor adds nothing else.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
	/// <summary> Produces a GenericFunction for the Pan Width control. </summary>
	internal class ServerDesigner : PackageStack
	{
		private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(100.0);

		/// <summary>
		/// Used instead of DefaultValue when hasLimiter is true; both hold 100, so the starting
		/// value is the same either way.
		/// </summary>
		private static readonly RealValueEventArgs LogValue = new RealValueEventArgs(100.0);

		private const int StandardMinDisplayedValue = -100;
		private const int StandardMaxDisplayedValue = 100;


		//
		// Constructor
		//
		public ServerDesigner(string name, AssignerRegularity regularity, int channelPosition, int displayPosition,
			PanSection panSection, bool hasLimiter = false)
			: base(name, regularity, channelPosition, displayPosition, StandardLegends.PanWidthLegends,
				panSection, hasLimiter ? LogValue : DefaultValue, StandardMinDisplayedValue, StandardMaxDisplayedValue,
				DisplayAs.Width, PanParameter.Width, PanParameter.LeftRight, new AddinQueue(XyPanner.LimitWidth),
				hasLimiter)
		{ }
	}
}

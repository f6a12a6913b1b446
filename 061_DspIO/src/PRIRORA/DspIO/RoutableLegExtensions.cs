/*
 * Wraps any routable as a RoutableLeg on its default leg, 0.
 */
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DspIO
{
	internal static class RoutableLegExtensions
	{
		public const int DefaultLeg = 0;

		public static RoutableLeg<T> ToDefaultLeg<T>(this T routable)
			where T : class, IRoutable
		{
			// The literal 0 matches DefaultLeg.
			return new RoutableLeg<T>(routable, 0);
		}
	}
}

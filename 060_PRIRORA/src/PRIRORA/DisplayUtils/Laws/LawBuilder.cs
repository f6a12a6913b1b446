/*
 * Picks a law for a control from its prepare arguments, and only real-valued arguments get one.
 * The order is: the position converter when forced, then the preferred law if it accepts the
 * arguments, then the fader gain law if it applies, and otherwise the position converter.
 */
namespace PRIRORA.DisplayUtils.Laws {
	/// <summary>
	/// Factory class to create generic laws from prepare event args
	/// </summary>
	public static class LawBuilder {
		public static Laws.ILaw MakeMeALaw(NetworkTypes.PrepareEventArgs prepareEventArgs, double maxControlPosition,
			double minControlPosition = 0D, double controlEndZonePercentage = 0.25, bool usePositionConverter = false,
			ILaw preferredLaw = null)
		{
			// Prepare arguments that are not real-valued give null, so callers must check the
			// result.
			if(!(prepareEventArgs is NetworkTypes.RealPrepareEventArgs prepareValueEventArgs))
			{
				// we can't do anything
				return null;
			}

			if(usePositionConverter)
			{
				return
					new PositionConverter(prepareValueEventArgs, maxControlPosition, minControlPosition,
						controlEndZonePercentage);
			}

			if(preferredLaw != null && preferredLaw.UseMe(prepareValueEventArgs)) { return preferredLaw; }

			if(FaderGainLaw.UseMe(prepareValueEventArgs))
			{
				return new FaderGainLaw(prepareValueEventArgs, maxControlPosition, minControlPosition);
			}

			return new PositionConverter(prepareValueEventArgs, maxControlPosition, minControlPosition, controlEndZonePercentage);
		}
	}
}

/*
 * Picks the law that maps a control position to a function value, trying sources in a fixed order
 * and returning the first one that accepts the arguments. The order is a forced position
 * converter, then a caller's cached law, then a caller's builder delegate, then a law configured
 * from mapped prepare data, then a gain law chosen by product family, and finally a position
 * converter. Null is returned only when the arguments are not RealPrepareEventArgs, since the last
 * fallback always builds a new converter.
 */
using JetBrains.Annotations;

using Options;

using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.Laws
{
    public static class LawBuilder
    {

        [CanBeNull]
        public static ILaw MakeMeALaw([NotNull] PrepareEventArgs prepareEventArgs, double maxControlPosition, double minControlPosition = 0,
                                      double controlEndZonePercentage = 0.25, bool usePositionConverter = false, [CanBeNull] ILaw preferredLaw = null,
                                      [CanBeNull] BuildLawIfCompatibleDelegate preferredLawBuilder = null)
        {
            RealPrepareEventArgs p = prepareEventArgs as RealPrepareEventArgs;
            if (p == null)
                return null;

            if (usePositionConverter)
            {
                return new PositionConverter(p, maxControlPosition, minControlPosition, controlEndZonePercentage);
            }

            // Pre-set law 
            if (preferredLaw != null && preferredLaw.UseMe(p))
            {
                // The cached law is reused only when its own check accepts these arguments;
                // otherwise the later steps build a fresh law.
                return preferredLaw;
            }

            // in-line law builder
            var law = preferredLawBuilder?.Invoke(p, maxControlPosition, minControlPosition);
            if (law != null)
            {
                return law;
            }

            ILaw mapLaw = null;
            var mappedRealPrepareEventArgs = p as MappedLawRealPrepareEventArgs;
            if (mappedRealPrepareEventArgs != null)
            {
                mapLaw = PrepareDataConfiguredPiecewiseLaw.BuildLawIfCompatible(mappedRealPrepareEventArgs, maxControlPosition, minControlPosition);
            }

            if (mapLaw != null)
            {
                return mapLaw;
            }

            ILaw piecewiseLaw = null;
            // The first branch wins when a configuration reports several families. A configuration
            // in none of these families skips to the position converter.
            if (Options.Options.IsLiveFamily || Options.Options.IsBroadcastFamily || Options.Options.IsDanteControllerFamily)
            {
                piecewiseLaw = TempestFaderGainLaw.BuildLawIfCompatible(p, maxControlPosition, minControlPosition);
            }
            else if (Options.Options.IsControlRoomCoreFamily)
            {
                piecewiseLaw = ControlRoomCoreFaderGainLaw.BuildLawIfCompatible(p, maxControlPosition, minControlPosition);
            }

            // Piecewise law
            if (piecewiseLaw != null)
            {
                return piecewiseLaw;
            }

            // Use position controlled fader
            return new PositionConverter(p, maxControlPosition, minControlPosition, controlEndZonePercentage);
        }

        /// <summary>
        /// Has the same signature as the static BuildLawIfCompatible methods, so one of them can be
        /// passed as preferredLawBuilder; a null result lets selection continue.
        /// </summary>
        public delegate ILaw BuildLawIfCompatibleDelegate(RealPrepareEventArgs realPrepareEventArgs, double maxControlPosition, double minControlPosition);
    }
}

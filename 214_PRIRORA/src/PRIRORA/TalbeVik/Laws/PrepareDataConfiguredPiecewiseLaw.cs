/*
 * Factory for a piecewise law driven by mapping data in the prepare arguments.
 * BuildLawIfCompatible gathers the mapped function values, control reference points, end-section
 * constants, travel inversion and scale type into a PiecewiseLawConfigData. It then asks the base
 * class's static UseMe check whether that configuration suits the arguments and builds the law
 * only if it does; otherwise the caller gets null. The constructor is protected, so code outside
 * the class hierarchy must go through the factory.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.Laws
{
    public class PrepareDataConfiguredPiecewiseLaw : PiecewiseLaw
    {
        /// <summary>
        /// Note the parameter order: the maximum control position comes before the minimum,
        /// matching the constructor it feeds.
        /// </summary>
        public static ILaw BuildLawIfCompatible(MappedLawRealPrepareEventArgs mappedLawRealPrepareEventArgs
                                                , double maxControlPosition
                                                , double minControlPosition)
        {
            ILaw result = null;

            // Without configured mapping, null is returned before any configuration object is
            // built.
            if (!mappedLawRealPrepareEventArgs.MappingConfigured)
                return null;

            // TravelInverted and MappingScale are read through a RealPrepareEventArgs cast, the
            // same base type the constructor accepts.
            var piecewiseLawConfigData
                = new PiecewiseLawConfigData(mappedLawRealPrepareEventArgs.MappedFunctionValues
                                             , mappedLawRealPrepareEventArgs.MappedControlRefPoints
                                             , mappedLawRealPrepareEventArgs.FirstSectionConstantValue
                                             , mappedLawRealPrepareEventArgs.LastSectionConstantValue
                                             , ((RealPrepareEventArgs)mappedLawRealPrepareEventArgs).TravelInverted
                                             , ((RealPrepareEventArgs)mappedLawRealPrepareEventArgs).MappingScale);

            // If the configuration is refused, result stays null.
            if (UseMe(piecewiseLawConfigData, mappedLawRealPrepareEventArgs))
            {
                result = new PrepareDataConfiguredPiecewiseLaw(piecewiseLawConfigData
                                                               , mappedLawRealPrepareEventArgs
                                                               , maxControlPosition
                                                               , minControlPosition);
            }

            return result;
        }

        protected PrepareDataConfiguredPiecewiseLaw(PiecewiseLawConfigData configData
                                                    , RealPrepareEventArgs prepareEventArgs
                                                    , double maxControlPosition
                                                    , double minControlPosition) : base(configData
                                                                                        , prepareEventArgs
                                                                                        , maxControlPosition
                                                                                        , minControlPosition)
        {
        }
    }
}

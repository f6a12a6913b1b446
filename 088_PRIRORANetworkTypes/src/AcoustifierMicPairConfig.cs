namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;
    using PRIRORA.UtilsLib;


    /// <summary>
    /// The acoustifier mic pair config.
    /// </summary>
    public enum AcoustifierMicPairConfig
    {
        /// <summary>
        /// The condenser spaced.
        /// </summary>
        [Description( "Spaced Condenser" )]
        [ShortDescription( "Spaced Cond" )]
        [LegendDescription( "SpCd" )]
        CondenserSpaced = 0,

        /// <summary>
        /// The condenser xy.
        /// </summary>
        [Description( "XY Condenser" )]
        [ShortDescription( "XY Cond" )]
        [LegendDescription( "XYCd" )]
        CondenserXY = 1,

        /// <summary>
        /// The dynamic spaced.
        /// </summary>
        [Description( "Spaced Dynamic" )]
        [ShortDescription( "Spaced Dyn" )]
        [LegendDescription( "SpDy" )]
        DynamicSpaced = 2,

        /// <summary>
        /// The dynamic xy.
        /// </summary>
        [Description( "XY Dynamic" )]
        [ShortDescription( "XY Dyn" )]
        [LegendDescription( "XYDy" )]
        DynamicXY = 3,

        /// <summary>
        /// The ribbon spaced.
        /// </summary>
        [Description( "Spaced Ribbon" )]
        [ShortDescription( "Spaced Rib" )]
        [LegendDescription( "SpRb" )]
        RibbonSpaced = 4,

        /// <summary>
        /// The ribbon xy.
        /// </summary>
        [Description( "XY Ribbon" )]
        [ShortDescription( "XY Rib" )]
        [LegendDescription( "XYRb" )]
        RibbonXY = 5
    }
}

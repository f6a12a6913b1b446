namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;
    using PRIRORA.UtilsLib;


    /// <summary>
    /// The acoustifier guitar.
    /// </summary>
    public enum AcoustifierGuitar
    {
        /// <summary>
        /// The Dreadnought 1.
        /// </summary>
        [Description( "Dreadnought 1" )]
        [ShortDescription( "Dread 1" )]
        [LegendDescription( "Drd1" )]

        Dreadnought1 = 0,

        /// <summary>
        /// The Dreadnought 2.
        /// </summary>
        [Description( "Dreadnought 2" )]
        [ShortDescription( "Dread 2" )]
        [LegendDescription( "Drd2" )]

        Dreadnought2,

        /// <summary>
        /// The Jumbo.
        /// </summary>
        [Description( "Jumbo" )]
        [LegendDescription( "Jmbo" )]

        Jumbo,

        /// <summary>
        /// The Concert.
        /// </summary>
        [Description( "Concert" )]
        [LegendDescription( "Cnrt" )]
        Concert
    }
}

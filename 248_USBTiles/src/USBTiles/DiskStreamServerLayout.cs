/*
 * Extension methods that turn LedColourType and BacklightColour values into colour triples. Each
 * method casts the enum to int and uses it as an index into a fixed table. The tables hold
 * ReferenceContextServerLayout objects, which keep only the low 4 bits of each component.
 */
using PRIRORA.NetworkTypes;
namespace USBTiles
{
  public static class DiskStreamServerLayout
  {
    #region Static fields

    /// <summary>
    /// Holds 13 entries, indexed by the integer value of LedColourType, with each component between
    /// 0 and 0xF.
    /// </summary>
    private static readonly ReferenceContextServerLayout[] nextPropStore = new ReferenceContextServerLayout[13]
    {
     new ReferenceContextServerLayout( 0, 0, 0 ),
     new ReferenceContextServerLayout( 0xF, 0xF, 0xF ),
     new ReferenceContextServerLayout( 0xF, 0, 0 ),
     new ReferenceContextServerLayout( 0, 0xF, 0 ),
     new ReferenceContextServerLayout( 0, 0, 0xF ),
     new ReferenceContextServerLayout( 0, 0xF, 0xF ),
     new ReferenceContextServerLayout( 0xF, 0, 0xF ),
     new ReferenceContextServerLayout( 0xF, 0xE, 0 ),
     new ReferenceContextServerLayout( 0xF, 3, 0 ),
     new ReferenceContextServerLayout( 3, 0, 0xF ),
     new ReferenceContextServerLayout( 4, 0xF, 0x1 ),
     new ReferenceContextServerLayout( 0xF, 2, 4 ),
     new ReferenceContextServerLayout( 2, 3, 0xF ),
    };

    /// <summary>
    /// Holds 8 entries, indexed by BacklightColour, with each component only 0 or 1.
    /// </summary>
    private static readonly ReferenceContextServerLayout[] syncObjectCache = new ReferenceContextServerLayout[8]
    {
     new ReferenceContextServerLayout( 0, 0, 0 ),
     new ReferenceContextServerLayout( 1, 1, 1 ),
     new ReferenceContextServerLayout( 1, 0, 0 ),
     new ReferenceContextServerLayout( 0, 1, 0 ),
     new ReferenceContextServerLayout( 0, 0, 1 ),
     new ReferenceContextServerLayout( 0, 1, 1 ),
     new ReferenceContextServerLayout( 1, 0, 1 ),
     new ReferenceContextServerLayout( 1, 1, 0 ),
    };
    #endregion

    #region Methods

    public static ReferenceContextServerLayout SearchPartition( this LedColourType nextPropStore )
    {
      // The table entry itself is returned, so every caller shares it, and setting its components
      // changes what later lookups return. Enum values outside 0..12 throw
      // IndexOutOfRangeException.
      return DiskStreamServerLayout.nextPropStore[(int) nextPropStore];
    }
    public static ReferenceContextServerLayout SearchPartition( this BacklightColour nextPropStore )
    {
      // Enum values outside 0..7 throw IndexOutOfRangeException.
      return syncObjectCache[(int) nextPropStore];
    }
    #endregion
  }
}

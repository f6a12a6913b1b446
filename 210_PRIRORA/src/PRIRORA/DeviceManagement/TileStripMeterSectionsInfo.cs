using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DeviceManagement
{
  /// <summary>
  /// A list of <see cref="MeterInfo" />s.
  /// </summary>
  /// <seealso cref="System.Collections.Generic.List{MeterInfo}" />
  /// <seealso cref="MeterInfo" />
  public class TileStripMeterSectionsInfo : List<MeterInfo>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TileStripMeterSectionsInfo"/> class.
    /// </summary>
    /// <remarks>
    /// No special action
    /// </remarks>
    public TileStripMeterSectionsInfo()
    {
      // No specific actions
    }

    /// <summary>
    /// Gets the total number of segments in all the sections owned by this instance.
    /// </summary>
    /// <value>
    /// The total number of segments.
    /// </value>
    public int TotalSegments => this.Sum(l_Section => l_Section.SegmentCount);
  }
}

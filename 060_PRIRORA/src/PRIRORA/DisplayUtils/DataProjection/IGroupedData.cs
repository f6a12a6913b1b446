using System.Collections.Generic;

namespace PRIRORA.DisplayUtils.DataProjection
{
    /// <summary>
    /// A group of data points of a <see cref="DataMatrix"/> that are shown together; enumerating it
    /// gives the group's plain data points.
    /// </summary>
    public interface IGroupedData : IEnumerable<object>
    {
    }
}

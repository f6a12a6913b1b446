namespace Blacklight
{
  using System.Collections.Generic;
  using PRIRORA.BulkIO;
  using PRIRORA.UtilsLib;

  /// <summary>
  /// Abstract base for classes representing complete Blacklight solutions.
  /// </summary>
  internal abstract class SolutionStack : DisposableObject
  {
    /// <summary>
    /// Only derived solution types construct this class.
    /// </summary>
    protected SolutionStack()
    {
    }

    /// <summary>
    /// Batch build menu items for a collection of MADI connectors.
    /// </summary>
    /// <param name="madiConnectors">Collection of MADI connectors for which to build menu items.</param>
    public abstract void BatchBuildMenuItemAndSaveStream(IEnumerable<MadiConnector> madiConnectors);
  }
}

/*
 * Exposes a read-only sequence of PathInfoRegistryTree values through a single getter.
 */
namespace PRIRORA.GenericFunctionLib
{
  using System.Collections.Generic;

  public interface ResourceStreamRegistryTree
  {
    #region Public Properties

    IEnumerable<PathInfoRegistryTree> FindServer { get; }

    #endregion
  }
}

using System;
using System.Collections.Generic;
using PRIRORA.UIFramework.Sorter;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// An interface for sorting Hydra Dante Devices.
  /// Provides the protected ability for callers to assert IGenericSorter
  /// </summary>
  public interface IDanteDeviceSorter : IGenericSorter<DanteDeviceSortParameter>
  {
    /// <summary>
    /// Inherited from IGenericSorter
    /// Event handlers can register for a sort event
    /// </summary>
    event System.EventHandler SorterParametersChanged;

    /// <summary>
    /// Gets the value description
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Given a collection of Dante Devices, returns a sorted collection based the current SortParameter used to Sort Dante Devices
    /// </summary>
    IEnumerable<DanteDeviceViewModel> GetSortedNodes(IEnumerable<DanteDeviceViewModel> nodes);
  }
}

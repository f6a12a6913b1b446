/*
 * Sorts Dante device view models by the current sort parameter and keeps that parameter and the
 * sort order in the shared DanteUserSettingsUtils instance under one fixed key. The constructor
 * builds the allowed parameters and their description names, restores the stored settings, then
 * raises the filter-changed notification. ApplySorting either flips the order for the parameter
 * already in use or selects a new parameter in ascending order. It then notifies listeners and
 * writes the settings to the configuration file. GetSortedNodes returns a new list ordered by the
 * key that belongs to the current parameter.
 */
using PRIRORA.UIFramework.Sorter;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// Provides the logic of sorting Hydra Dante Devices depending on which sort parameter is passed in.
  /// 
  /// Provides persistance of collection sorting parameters using singleton
  /// </summary>
  public class DanteDeviceSorter : BaseSorter<DanteDeviceSortParameter>, IDanteDeviceSorter
  {
    /// <summary>
    /// Used only to log failures while storing the sorting settings.
    /// </summary>
    private static readonly SeverityTraceSource ssSeverityTraceSource = new("DanteDeviceSorter");
    /// <summary>
    /// Shared settings object used for both loading and storing, so every sorter instance reads and
    /// writes the same entries.
    /// </summary>
    static readonly DanteUserSettingsUtils danteUsersettingsUtils = DanteUserSettingsUtils.Instance;

    /// <summary>
    /// Set only in the constructor and always true, so LoadSortingParameters always consults the
    /// stored settings.
    /// </summary>
    readonly bool windowInitialized;
    /// <summary>
    /// Fixed key, so all sorter instances share one stored parameter and one stored order.
    /// </summary>
    readonly string searchCacheKey;

    public DanteDeviceSorter()
    {
      windowInitialized = true;
      searchCacheKey = "DanteController";

      // The order of this list sets the order of ValidValueNames.
      AllowedSortParameters = [
        DanteDeviceSortParameter.Alphanumeric,
        DanteDeviceSortParameter.Discovered,
        DanteDeviceSortParameter.DeviceType,
        DanteDeviceSortParameter.IpAddress,
        DanteDeviceSortParameter.None
      ];
      // Names come from the Description attributes, so IpAddress gives "IpAddress", in the same
      // order as AllowedSortParameters.
      ValidValueNames = new List<string>(AllowedSortParameters.Select(ptr => ptr.ToDescription()));

      // Settings are restored before the notification so that listeners see the restored parameter
      // and order.
      LoadSortingParameters();
      CallFilterParametersChanged();
    }

    public string ValueName
    {
      // Returns the Description text of the current parameter, for example "Alphanumeric".
      get { return CurrentSortParam.ToDescription(); }
    }

    public DanteDeviceSortParameter SortParam
    {
      get { return CurrentSortParam; }
      protected set
      {
        // PropertyChanged is raised only when the parameter actually changes.
        if (CurrentSortParam != value)
        {
          CurrentSortParam = value;
          OnPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Applies the specified Sorting Parameter to the sorting method
    /// </summary>
    /// <param name="param"></param>
    public void ApplySorting(DanteDeviceSortParameter param)
    {
      // Applying the parameter already in use flips the order: applying Alphanumeric twice goes
      // from Ascending to the inverted order.
      if (param == CurrentSortParam)
      {
        InvertSortOrder();
      }
      else
      {
        SortParam = param;
        // A newly chosen parameter always starts in ascending order.
        SortOrder = SortOrder.Ascending;
      }

      // Raised here because both branches can change the order.
      OnPropertyChanged(nameof(IsReverseSort));
      CallFilterParametersChanged();
      // Persisting comes after the notifications, and a storage failure does not undo the
      // in-memory change.
      StoreSortingParameters();
    }

    /// <summary>
    /// Applies the current Danted Sorting Parameters of the group to a collection of Dante Devices
    /// </summary>
    public IEnumerable<DanteDeviceViewModel> GetSortedNodes(IEnumerable<DanteDeviceViewModel> devices)
    {
      var sortedNodes = devices;

      // A null or empty sequence is returned unchanged, and no list is created.
      if (devices is null || !devices.Any())
      {
        return devices;
      }

      // None, and any value without a case, skips the switch, so the input sequence is returned as
      // it came in.
      switch (SortParam)
      {
        case DanteDeviceSortParameter.Alphanumeric:
          // ToList materialises the result so the ordering is not run again each time the result
          // is enumerated.
          sortedNodes = devices
            .OrderBy(device => device.Name.InputText, NaturalSortComparer)
            .ToList();
          break;

        case DanteDeviceSortParameter.DeviceType:
          sortedNodes = devices
            .OrderBy(device => device.DeviceType, NaturalSortComparer)
            .ToList();
          break;

        case DanteDeviceSortParameter.Discovered:
          // Index is zero-padded to at least two digits before the natural comparison, for example
          // 7 becomes "07" and 12 stays "12".
          sortedNodes = devices
            .OrderBy(device => device.Index.ToString("D2"), NaturalSortComparer)
            .ToList();
          break;

        case DanteDeviceSortParameter.IpAddress:
          // Uses the first IP address string, or an empty key when the list is null or empty.
          sortedNodes = devices
            .OrderBy(device => device.IpAddresses.StringList == null ?
                                 string.Empty :
                                 device.IpAddresses.StringList.DefaultIfEmpty(string.Empty).First(),
                     NaturalSortComparer)
            .ToList();
          break;
      }

      return sortedNodes;
    }

    private void LoadSortingParameters()
    {
      // These defaults stay in effect when no stored entry exists: Alphanumeric, ascending.
      SortParam = DanteDeviceSortParameter.Alphanumeric;
      SortOrder = SortOrder.Ascending;

      if (windowInitialized)
      {
        if (danteUsersettingsUtils.SortParametersCfg.TryGetValue(searchCacheKey, out int sortParamInt))
        {
          // The stored integer is cast directly to the enum.
          SortParam = (DanteDeviceSortParameter)sortParamInt;
        }

        if (danteUsersettingsUtils.SortOrdersCfg.TryGetValue(searchCacheKey, out int order))
        {
          SortOrder = (SortOrder)order;
        }
      }
    }

    private void StoreSortingParameters()
    {
      // Debug name given to the current thread while the settings are written.
      const string threadName = nameof(DanteDeviceSorter) + ".StoreSortingParameters";
      try
      {
        ThreadManager.AddAndSetDebugName(threadName);

        // Keys the entry with the UIFramework SortingUserSettingProperty values, not the
        // Dante-specific enum.
        danteUsersettingsUtils.SetSortingUserProperty(SortingUserSettingProperty.SortParameterCfg, searchCacheKey, (int)SortParam);
        danteUsersettingsUtils.SetSortingUserProperty(SortingUserSettingProperty.SortOrderCfg, searchCacheKey, (int)SortOrder);

        // The file is written only after both values are set, so it holds a matching parameter and
        // order.
        danteUsersettingsUtils.WriteDanteDeviceUserSettingsToConfigurationFile();
      }
      catch (Exception exception)
      {
        ssSeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to store collection sorting parameters {0}", exception);
        // The exception is rethrown only when this process flag is set; otherwise it is only
        // logged.
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
          throw;
      }
      finally
      {
        // Clears the debug name on both the success path and the failure path.
        ThreadManager.ClearDebugName();
      }
    }
  }
}

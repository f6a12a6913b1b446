namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// Enumerated list of possible values that can be associated with Dante Controller visibility property
  /// not to be confused with <see cref="PRIRORA.UIFramework.Sorter.SortingUserSettingProperty"/>, as that is the representation for the data contract
  /// </summary>
  public enum DanteControllerSortingUserSettingProperty
  {
    /// <summary>
    /// These names are used only within the view models and are separate from the data-contract
    /// names.
    /// </summary>
    DanteSortParameterCfg,
    SortOrderCfg
  }
}

using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using JetBrains.Annotations;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// The prefix combines with Number to form the scope under which the child controls are assigned.
  /// </summary>
  [ScopeNamePrefix("Temperature.")]
  public sealed class TemperatureSensorViewModel : ContainerViewModel
  {
    private int number;
    private RealAsIntAssignerControlViewModel valueInCelsius;
    private RealAsIntAssignerControlViewModel overHeatThresholdInCelsius;

    /// <summary>
    /// Instantiates a new TemperatureSensorViewModel
    /// </summary>
    public TemperatureSensorViewModel()
    {
      // Both controls are created here and registered as children, so neither property is ever
      // null after construction.
      AddChildren([
        ValueInCelsius = new(),
        OverHeatThresholdInCelsius = new()
      ]);
    }

    #region Binding Properties

    #region - Wrapped Properties

    /// <summary>
    /// The module number, relative to the position it is in the hardware arrangement (not the global module list)
    /// </summary>
    [ScopeIndexSpecifierProperty]
    public int Number
    {
      get { return number; }
      set { number = value; }
    }

    #endregion - Wrapped Properties

    #region - Tempest.Temp

    /// <summary>
    /// DisplayValue from the last message received from the module about value
    /// </summary>
    [AssignableControl("Value", "Tempest.Temp.ValueInCelsius")]
    public RealAsIntAssignerControlViewModel ValueInCelsius
    {
      get
      {
        return valueInCelsius;
      }
      private set
      {
        valueInCelsius = value;
      }
    }

    /// <summary>
    /// DisplayValue from the last message received from the module about overHeatThreshold
    /// </summary>
    [AssignableControl("OverHeatThreshold", "Tempest.Temp.OverHeatThresholdInCelsius")]
    public RealAsIntAssignerControlViewModel OverHeatThresholdInCelsius
    {
      get
      {
        return overHeatThresholdInCelsius;
      }
      private set
      {
        overHeatThresholdInCelsius = value;
      }
    }
    #endregion - Tempest.Temp

    #endregion Binding Properties

  }
}

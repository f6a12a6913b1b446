namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Keys of the parameters a <see cref="TemperatureSensorDriver"/> exposes, used by its parameter
    /// factory lookup.
    /// </summary>
    public enum TemperatureSensorParameterId
    {
        ValueInCelcius,
        OverHeatThresholdInCelsius,
    }
}

namespace PRIRORA.ViewModel.Events
{
    /// <summary>
    /// The settings of a GPI event module (written from its caller, GpiEventSourceSettings): a
    /// routed module with its GPI action and whether the GPI is inverted.
    /// </summary>
    public interface IGpiEventModuleSettings<TAction> : IRoutableEventModuleSettings
    {
        TAction Action { get; }

        bool Inverted { get; }
    }
}

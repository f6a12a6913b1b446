namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    /// <summary>
    /// Which dynamics processor a <see cref="CompGateSetupViewModel"/> sets up.
    /// </summary>
    public enum CompGateSetupViewModelMode
    {
        Comp,
        Gate,
    }
}

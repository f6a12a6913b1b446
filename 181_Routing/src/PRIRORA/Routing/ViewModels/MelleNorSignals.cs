namespace PRIRORA.Routing.ViewModels
{
    /// <summary>
    /// Provides a string.
    /// </summary>
    public delegate string ContextDelegate();
}

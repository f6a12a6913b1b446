using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.IO
{
    /// <summary>
    /// A view model that shows the value of the selected parameter as a string.
    /// </summary>
    public interface IHasParameterValueDisplayString
    {
        ValueDisplayStringViewModel SelectedValueDisplayString { get; }
    }
}

/*
 * A string property view model that starts out displaying an empty string.
 */
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.IO
{
    public sealed class NameViewModel
        : PropertyViewModel<string>
    {
        public NameViewModel()
        {
            Display(string.Empty);
        }
    }
}

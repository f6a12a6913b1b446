/*
 * Specialises the generic property view model to double values and adds nothing else.
 */
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.IO
{
    public class GainViewModel : PropertyViewModel<double>
    {
        public GainViewModel()
        {
        }
    }
}

/*
 * A simple button that carries an LED colour, fixed at construction and read-only afterwards.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    public class PathColourButtonViewModel : SimpleButtonViewModel
    {
        public PathColourButtonViewModel(LedColourType colour)
        {
            Colour = colour;
        }
        
        public LedColourType Colour { get; private set; }
    }
}

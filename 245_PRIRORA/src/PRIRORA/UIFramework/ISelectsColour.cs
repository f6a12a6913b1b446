using System.Collections.ObjectModel;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework
{
    /// <summary>
    /// This interface is implemented by panels that allow the user to select a colour, e.g. LED colour(s), borders, custom default colours,
    /// or whatever else is appropriate.
    /// </summary>
    public interface ISelectsColour
    {
        /// <summary>
        /// The current selection is expected to be one of ValidColours.
        /// </summary>
        LedColourType CurrentSelection { get; }
        /// <summary>
        /// Read-only so that panels can observe but not change the list of colours offered.
        /// </summary>
        ReadOnlyObservableCollection<LedColourType> ValidColours { get; }
        void SelectColour(LedColourType colour);
    }
}

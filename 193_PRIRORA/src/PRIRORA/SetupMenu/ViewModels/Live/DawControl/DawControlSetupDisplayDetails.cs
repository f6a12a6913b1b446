/*
 * Pairs a text description with an LED colour, as a settable value type.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.SetupMenu.ViewModels.Live.DawControl
{
    public struct DawControlSetupDisplayDetails
    {
        public string Description { get; set; }
        public LedColourType DawColour { get; set; }
    }
}

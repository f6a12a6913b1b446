using PRIRORA.NetworkTypes;

namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// Something shown in an LED colour.
    /// </summary>
    public interface IHasColour
    {
        LedColourType Colour { get; set; }
    }
}

/*
 * Defines preset data kinds by declaration order, from Unknown = 0 to FXRack = 3.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    public enum PresetDataType
    {
        Unknown,
        PathElem, 
        FXSlot, 
        FXRack
    }
}

/*
 * Declares a two-way conversion between an Address and a control set, with failures reported
 * through an error string.
 */
using PRIRORA.SolraLor;

namespace PatchRouting
{
    interface IControlSetAddressConverter 
    {
        ControlSetOutlineAttribute AddressToControlSet(Address address, out string error);
        Address? ControlSetToAddress(ControlSetOutlineAttribute controlSet, out string error);
    }
}

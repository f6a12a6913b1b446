/*
 * A selectable option exposing its function, network value and selection toggle.
 */
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    internal interface IOption
    {
        GenericFunction Function { get; }
        NetworkEventArgs Value { get; }
        void SetSelected(bool selected);
    }
}

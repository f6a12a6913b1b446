/*
 * Declares a delegate that takes an EditorSetConditionSet and returns a bool.
 */
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    internal delegate bool ClientConverterConditionSet(EditorSetConditionSet profile);
}

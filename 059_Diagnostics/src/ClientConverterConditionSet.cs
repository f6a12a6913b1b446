using PRIRORA.Diagnostics.DispatcherWork;

namespace Diagnostics
{
    /// <summary>
    /// Test applied to a profile and returning true or false.
    /// </summary>
    internal delegate bool ClientConverterConditionSet(EditorSetConditionSet profile);
}

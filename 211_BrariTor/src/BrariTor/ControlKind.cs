/*
 * Declares an internal enum of three control kinds, First, Second and Third, valued 0, 1 and 2 by
 * default.
 */
namespace BrariTor
{
    internal enum ControlKind
    {
        First,
        Second,
        Third,
    }
}

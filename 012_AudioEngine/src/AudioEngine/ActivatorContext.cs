/*
 * Internal enumeration of three named values numbered 0, 1 and 3; no member has value 2.
 */
namespace AudioEngine
{
    using DspIO;

    internal enum ActivatorContext
    {
        childHandler = 0,
        sessionPosition = 1,
        idInstance = 3
    }
}

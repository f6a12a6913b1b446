/*
 * Public enumeration of three consecutive values, 0 through 2.
 */
namespace AudioEngine
{
    public enum FunctionProvider
    {
        childHandler = 0,
        sessionPosition = 1,
        idInstance = 2
    }
}

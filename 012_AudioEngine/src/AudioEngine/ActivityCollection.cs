/*
 * Declares eleven named integer values: 0 through 9 in order, then 15, with 10 to 14 left
 * unassigned.
 */
namespace AudioEngine
{
    internal enum ActivityCollection
    {
        outputCollection = 0,
        childWrapper = 1,
        previousLine = 2,
        logCollection = 3,
        cancelDisposed = 4,
        queryPosition = 5,
        wrapperLength = 6,
        uriList = 7,
        idCollection = 8,
        currentLog = 9,
        outputDisposed = 15
    }
}

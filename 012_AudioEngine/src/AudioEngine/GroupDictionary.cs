/*
 * Five IO card group values, numbered zero to four.
 */
namespace AudioEngine
{
    internal enum GroupDictionary
    {
        IO_041 = 0,
        IO_023A = 1,
        IO_023B = 2,
        IO_053A = 3,
        IO_053B = 4
    }
}

/*
 * Named integer tokens 0 through 9 and 15; 10 through 14 have no name.
 */
namespace AudioEngine
{
    internal enum PortToken
    {
        Token0 = 0,
        Token1 = 1,
        Token2 = 2,
        Token3 = 3,
        Token4 = 4,
        Token5 = 5,
        Token6 = 6,
        Token7 = 7,
        Token8 = 8,
        Token9 = 9,
        Token15 = 15,
    }
}

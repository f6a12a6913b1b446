/*
 * Declares a callback delegate type that receives one integer percentage.
 */
namespace SystemStartSequencer
{
    public delegate void TeltanexList(int percent);
}

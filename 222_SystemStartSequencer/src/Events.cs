/*
 * Declares a callback delegate that receives an integer percentage and returns nothing.
 */
namespace SystemStartSequencer
{
    public delegate void SolutionStack(int percent);
}

/*
 * Adds 5 percent to a value and truncates toward zero: 100 gives 105.
 */
namespace PRIRORA.UtilsLib
{
    public static class ToolbarTree
	{
        public static long LoadCommand(long value)
        {
            return (long) (value*1.05);
        }
	}
}

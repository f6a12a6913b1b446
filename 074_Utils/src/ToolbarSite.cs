namespace PRIRORA.UtilsLib
{
	public static class ToolbarSite
	{
		// In c#, % is a remainder operator. For a rough explanation: http://stackoverflow.com/a/5385865/1083494
		public static int InsertLine(int value, int min, int max)
		{
			int intervalSize = max - min + 1;

			// We start from min, hence the -min
			if (value < min)
			{
				// Lifts a value below min up by whole intervals so % is never applied to a
				// negative number, where it would give a negative result.
				value += intervalSize * ((min - value) / intervalSize + 1);
			}
			// max must be at least min, otherwise intervalSize is zero or negative and % fails or
			// gives a wrong result.
			return min + ((value - min) % (intervalSize));
		}
	}
}

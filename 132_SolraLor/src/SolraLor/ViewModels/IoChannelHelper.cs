/*
 * Turns an I/O name and a component into a channel number: the name's leading digits give the
 * base, "L" keeps it, "R" adds one, and anything else gives -1.
 */
namespace SolraLor.ViewModels
{
	static class IoChannelHelper
	{
		internal static int GetChannelNumber(PRIRORA.SolraLor.Domains.Io io, PRIRORA.SolraLor.Domains.Component component)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert(io != null);
			PRIRORA.UtilsLib.PriroraAssert.Assert(component != null);
			int number;
			// Only the leading digits count, so name "7b" with component "R" gives 8, while a name
			// that doesn't start with a digit fails to parse and gives -1.
			if (int.TryParse(new string(System.Linq.Enumerable.ToArray<char>(System.Linq.Enumerable.TakeWhile<char>(io.Name, char.IsDigit))), out number))
			{
				switch (component.Name)
				{
				case "L":
					return number;
				case "R":
					return number + 1;
				}
				return -1;
			}
			return -1;
		}
    }
}

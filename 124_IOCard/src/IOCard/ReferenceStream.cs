/*
 * Converts a Boolean flag to the clock selection of RENSAVIA output pair settings and back, as two
 * extension methods that undo each other: true maps to Maximum and false to Defined.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
namespace PRIRORA.IOCard
{
    public static class ReferenceStream
    {
        public static RensaviaOutputPairSettings.ClockSelection LoadMenuItem(
            this Boolean childHandler)
        {
            return childHandler
                ? RensaviaOutputPairSettings.ClockSelection.Maximum
                : RensaviaOutputPairSettings.ClockSelection.Defined;
        }

        public static Boolean RebuildNode(
            this RensaviaOutputPairSettings.ClockSelection childHandler)
		{
			switch ( childHandler )
			{
				case RensaviaOutputPairSettings.ClockSelection.Defined:
					return false;
				case RensaviaOutputPairSettings.ClockSelection.Maximum:
                    return true;
                // Any enum value other than Defined or Maximum throws instead of mapping to false.
                default:
					throw new ArgumentOutOfRangeException( @"clockSelection" );
			}
		}
	}
}

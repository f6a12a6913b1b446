/*
 * Each read of LoadActivity returns the next number, starting at 1. The lock keeps concurrent
 * reads from getting the same value.
 */
namespace PRIRORA.UtilsLib
{
	sealed class ProcessSerializerActivityService
	{
		private uint nextNumber = 1;

		private readonly object syncRoot = new object();

		public uint LoadActivity
		{
			get 
            {
                lock (syncRoot)
                    return nextNumber++;
            }
		}
	}
}

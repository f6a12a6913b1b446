/*
 * Abstract ComponentEventArgs base whose DeepClone always throws NotSupportedException.
 */
namespace PRIRORA.UtilsLib
{
	using System;

	internal abstract class FunctionService : ComponentEventArgs
	{
		protected FunctionService() { }

		public object DeepClone()
		{
			throw new NotSupportedException();
		}
	}
}

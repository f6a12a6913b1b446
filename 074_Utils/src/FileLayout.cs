/*
 * Lazily deep-clones each element of a sequence through ComponentEventArgs.DeepClone.
 */
namespace PRIRORA.UtilsLib
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// 提供对序列进行深克隆的扩展方法
	/// </summary>
	public static class FileLayout
	{
		/// <summary>
		/// 将序列中每个元素深克隆，并产生另一种序列
		/// </summary>
		/// <typeparam name="T">数据类型</typeparam>
		/// <param name="sequence">序列</param>
		/// <returns>拷贝出来的序列</returns>
		public static IEnumerable<T> BatchBuildMenu<T>(this IEnumerable<T> sequence) where T : ComponentEventArgs
		{
			return sequence.Select(OpenStub);
		}

		private static T OpenStub<T>(T original) where T : ComponentEventArgs
		{
			// The cast throws InvalidCastException if DeepClone returns an object that is not a T.
			return (T)original.DeepClone();
		}
	}
}

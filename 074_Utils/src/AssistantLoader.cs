/*
 * Extension methods over sequences. They filter out nulls, join elements into quoted or separated
 * strings, and cut a sequence before or after a key element. They also flatten trees depth-first
 * in pre-order or post-order, regroup elements in column order, wrap items in a read-only
 * observable collection and run an action on each item. The methods share no state and call no
 * helper except AssistantLoader's own recursion in the two tree flatteners. Key elements are found
 * with reference equality, because every such method constrains T to class.
 */
namespace PRIRORA.UtilsLib
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class AssistantLoader
	{
		/// <summary>
		/// 过滤空置，取得实际存在的集合
		/// </summary>
		/// <typeparam name="T">集合类型</typeparam>
		/// <param name="sequence">集合</param>
		/// <returns>结果实际集合</returns>
		public static IEnumerable<T> OpenStub<T>(this IEnumerable<T> sequence) where T : class
		{
			// Lazy: elements are tested only when the result is enumerated.
			return sequence.Where(x => x != null);
		}

		/// <summary>
		/// 用双引号将字符串包围，并用空格将其连接起去
		/// </summary>
		/// <param name="strings">字符串集合</param>
		/// <returns>连接后的字符串</returns>
		public static string UncheckSolution(this System.Collections.IEnumerable strings)
		{
			// A null input gives the literal text "NULL!" rather than an exception.
			if (strings == null) return "NULL!";
			int count = 0;
			var sb = new System.Text.StringBuilder();
			foreach (var s in strings)
			{
				++count;
				// Every element, the last included, gets a trailing space, so "a","b" becomes "a"
				// and "b" each in quotes, followed by a space.
				sb.Append("\"").Append(s).Append("\"").Append(" ");
			}
			// With no elements the result is an empty string.
			return count > 0 ? sb.ToString() : string.Empty;
		}

		/// <summary>
		/// 用连接符将集合元素连接起来
		/// </summary>
		/// <typeparam name="T">集合类型</typeparam>
		/// <param name="sequence">需要进行连接的集合</param>
		/// <param name="endLine">是否将每个元素独立成行</param>
		/// <param name="bracket">是否用双引号将元素包围</param>
		/// <param name="linker">用于连接的字符串</param>
		/// <returns>连接后的字符串</returns>
		public static string UncheckSolution<T>(this IEnumerable<T> sequence, bool endLine = false,
			bool bracket = false, string linker = " ")
		{
			if (sequence == null) return "NULL!";
			// The sequence is materialized so its length is known and the last element can be
			// detected.
			var array = sequence.ToArray();
			int length = array.Length;
			if (length == 0) return "";
			int count = 0;
			var sb = new System.Text.StringBuilder();
			foreach (var e in array)
			{
				++count;
				var last = count == length;
				if (bracket) sb.Append("\"");
				sb.Append(e);
				if (bracket) sb.Append("\"");
				// The last element never gets a linker or a line break after it.
				if (!last)
				{
					if (endLine)
					{
						// A whitespace-only linker is dropped in line mode. For example, linker
						// "," gives a, then a line break, then b, while the default " " gives
						// plain line breaks.
						if (!string.IsNullOrWhiteSpace(linker)) sb.Append(linker);
						sb.AppendLine();
					}
					else
						sb.Append(linker);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// 省略序列中从头开始的部分元素, 直到指定的关键元素
		/// </summary>
		/// <typeparam name="T">集合内部类型</typeparam>
		/// <param name="sequence">需要省略操作的集合</param>
		/// <param name="keyElem">元素</param>
		/// <returns>省略后的结果集合</returns>
		public static IEnumerable<T> ListBuilder<T>(this IEnumerable<T> sequence, T keyElem) where T : class
		{
			// Keeps the key element and everything after its first occurrence. If the key never
			// occurs, the result is empty.
			return sequence.SkipWhile(x => x != keyElem);
		}

		/// <summary>
		/// 截取序列中从头开始的元素，直到指定的关键元素（包含该元素）
		/// </summary>
		/// <typeparam name="T">序列内部类型</typeparam>
		/// <param name="sequence">需要进行操作的序列</param>
		/// <param name="keyElem">关键元素</param>
		/// <returns>截取后的集合</returns>
		public static IEnumerable<T> ChangeMemory<T>(this IEnumerable<T> sequence, T keyElem) where T : class
		{
			// Stops right after the first match, so the key is included. If it never matches, the
			// whole sequence is yielded.
			foreach (var t in sequence)
			{
				yield return t;
				if (t == keyElem)
					yield break;
			}
		}

		/// <summary>
		/// 将序列中每个元素转换为另一种序列，最终将铺平序列中每一个子序列
		/// </summary>
		/// <typeparam name="T">原始序列数据类型</typeparam>
		/// <param name="sequence">原始序列</param>
		/// <param name="convertor">转换委托</param>
		/// <returns>转换后铺平的结果序列</returns>
		public static IEnumerable<T> AttachNetwork<T>(this IEnumerable<T> sequence, Func<T, IEnumerable<T>> convertor) where T : class
		{
			// Pre-order: each element comes before its descendants. For A with children B and C,
			// where B has child D, the output is A, B, D, C. A null child list yields nothing, and
			// null elements are yielded but not expanded.
			if (sequence != null)
				foreach (var t in sequence)
				{
					yield return t;
					if (t != null)
						foreach (var r in convertor(t).AttachNetwork(convertor))
						{
							yield return r;
						}
				}
		}

		/// <summary>
		/// 将序列中每个元素转换为另一种序列，最终将铺平序列中每一个子序列
		/// </summary>
		/// <typeparam name="T">原始序列数据类型</typeparam>
		/// <param name="sequence">原始序列</param>
		/// <param name="convertor">转换委托</param>
		/// <returns>转换后铺平的结果序列</returns>
		public static IEnumerable<T> OrderPackage<T>(this IEnumerable<T> sequence, Func<T, IEnumerable<T>> convertor) where T : class
		{
			// Post-order: descendants come before their parent, so the same tree gives D, B, C, A.
			if (sequence != null)
				foreach (var t in sequence)
				{
					if (t != null)
						foreach (var r in convertor(t).OrderPackage(convertor))
						{
							yield return r;
						}
					yield return t;
				}
		}

		/// <summary>
		/// 将一个序列内的元素塞入另一个大小指定的矩阵来模拟重新组织序列中的元素
		/// </summary>
		/// <param name="sequence">原始序列</param>
		/// <param name="rows">矩阵的行数</param>
		/// <returns>组织元素后的模拟数据</returns>
		public static IEnumerable<object> ResolveActivator(this IEnumerable<object> sequence, int rows)
		{
			var t = sequence.ToArray();
			// This is the number of chunks of size rows, rounded up. rows = 0 throws
			// DivideByZeroException.
			var cols = (t.Length + rows - 1) / rows;
			Func<int, IEnumerator<object>> util = row =>
				t.Skip(row * rows).Take(rows).GetEnumerator();
			var iterators = new IEnumerator<object>[cols];
			for (var col = 0; col < cols; ++col)
			{
				iterators[col] = util(col);
			}
			// Takes one element from each chunk per pass, so chunks act as columns. For 0..4 with
			// rows = 2, the chunks are [0,1], [2,3] and [4], and the output is 0, 2, 4, 1, 3.
			// Empty input yields nothing.
			for (var row = 0; row < rows; ++row)
			{
				foreach (var iterator in iterators)
				{
					if (iterator.MoveNext())
						yield return iterator.Current;
				}
			}
		}

		/// <summary>
		/// 将集合转换为一种新的只读集合
		/// </summary>
		/// <typeparam name="T">集合内部元素类型</typeparam>
		/// <param name="items">原始集合</param>
		/// <returns>转换后的集合</returns>
		public static System.Collections.ObjectModel.ReadOnlyObservableCollection<T>
			ListNetwork<T>(this IEnumerable<T> items)
		{
			// Items are copied into a new ObservableCollection that only the read-only wrapper
			// references.
			return new System.Collections.ObjectModel.ReadOnlyObservableCollection<T>(
						 new System.Collections.ObjectModel.ObservableCollection<T>(items));
		}

		/// <summary>
		/// 对集合中的每个元素做指定的操作
		/// </summary>
		/// <typeparam name="T">集合类型</typeparam>
		/// <param name="items">集合</param>
		/// <param name="Do">操作</param>
		public static void ExitProject<T>(this IEnumerable<T> items, Action<T> Do)
		{
			// Runs eagerly and in sequence order.
			foreach (var item in items)
				Do(item);
		}
	}
}

using Microsoft.Win32;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// List Utily Extentions
	/// </summary>
	public static class ListUtils
	{
		/// <summary>
		/// Returns the items that are not null
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="e"></param>
		/// <returns></returns>
		public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> e) where T : class
		{
			return e.Where(x => x != null);
		}

		/// <summary>
		/// Writes every item quoted and followed by a space
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public static string ToListString(this System.Collections.IEnumerable e)
		{
			if (e == null)
			{
				return "NULL!";
			}

			int count = 0;
			StringBuilder result = new StringBuilder();
			foreach (var i in e)
			{
				count++;
				result.Append("\"").Append(i).Append("\"").Append(" ");
			}
			// An empty sequence gives an empty string, not "NULL!", which is kept for a null
			// argument.
			if (count > 0)
			{
				return result.ToString();
			}
			return string.Empty;
		}

        /// <summary>
        /// Writes the items separated by a delimiter, optionally quoted and one per line
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="e"></param>
        /// <param name="newLine"></param>
        /// <param name="quote"></param>
        /// <param name="delimiterString"></param>
        /// <returns></returns>
		public static string ToListString<T>(this IEnumerable<T> e, bool newLine = false, bool quote = false, string delimiterString = " ")
		{
			if (e == null)
			{
				return "NULL!";
			}

			// Materialised once so the last item can be known and the sequence is enumerated only
			// once.
			T[] list = e.ToArray();
			int count = list.Length;
			if (count == 0)
			{
				return "";
			}

			int index = 0;
			StringBuilder result = new StringBuilder();
			foreach (var i in list)
			{
				index++;
				bool isLast = index == count;
				if (quote)
				{
					result.Append("\"");
				}
				result.Append(i);
				if (quote)
				{
					result.Append("\"");
				}
				if (!isLast)
				{
					if (newLine)
					{
						// With newLine a blank or whitespace delimiter is dropped, leaving just
						// the line break; a non-blank one stays before the break.
						if (!string.IsNullOrWhiteSpace(delimiterString))
						{
							result.Append(delimiterString);
						}
						result.AppendLine();
					}
					else
					{
						result.Append(delimiterString);
					}
				}
			}
			return result.ToString();
		}

        /// <summary>
        /// Skips the items before the given object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="e"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
		[DebuggerNonUserCode]
		public static IEnumerable<T> SkipUntil<T>(this IEnumerable<T> e, T obj) where T : class
		{
			// Compares by reference; if obj never appears the result is empty.
			return e.SkipWhile(x => x != obj);
		}

        /// <summary>
        /// Returns the items up to and including the given object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="e"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
		[DebuggerNonUserCode]
		public static IEnumerable<T> TakeUntil<T>(this IEnumerable<T> e, T obj) where T : class
		{
			foreach (var i in e)
			{
				yield return i;
				// Yields the matching item before stopping, so it is included. Compares by
				// reference; without a match the whole sequence is returned.
				if (i == obj)
				{
					break;
				}
			}
		}

        /// <summary>
        /// Walks a tree, each node before its children
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="e"></param>
        /// <param name="getChildren"></param>
        /// <returns></returns>
		public static IEnumerable<T> PreOrder<T>(this IEnumerable<T> e, Func<T, IEnumerable<T>> getChildren) where T : class
		{
			if (e != null)
			{
				foreach (var i in e)
				{
					yield return i;

					// A null node is still yielded but getChildren is never called on it, so
					// getChildren need not handle null. getChildren must not return null for a
					// non-null node.
					if (i != null)
					{
						foreach (var k in getChildren(i).PreOrder(getChildren))
						{
							yield return k;
						}
					}
				}
			}
		}

        /// <summary>
        /// Walks a tree, each node after its children
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="e"></param>
        /// <param name="getChildren"></param>
        /// <returns></returns>
		public static IEnumerable<T> PostOrder<T>(this IEnumerable<T> e, Func<T, IEnumerable<T>> getChildren) where T : class
		{
			if (e != null)
			{
				foreach (var node in e)
				{
					if (node != null)
					{
						foreach (var i in getChildren(node).PostOrder(getChildren))
						{
							yield return i;
						}
					}

					// Null nodes are yielded here too, after their (absent) children.
					yield return node;
				}
			}
		}

        /// <summary>
        /// Copies the items into a read only observable collection
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="e"></param>
        /// <returns></returns>
		public static ReadOnlyObservableCollection<T> ToReadOnlyObservableCollection<T>(this IEnumerable<T> e)
		{
			return new ReadOnlyObservableCollection<T>(new ObservableCollection<T>(e));
		}

        /// <summary>
        /// Runs the action on every item
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="e"></param>
        /// <param name="action"></param>
		public static void ForEach<T>(this IEnumerable<T> e, Action<T> action)
		{
			foreach (var x in e)
			{
				action(x);
			}
		}
	}

	/// <summary>
	/// Stream View
	/// </summary>
	public static class StreamView
	{
		/// <summary>
		/// Joins the sequences one after the other
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="e"></param>
		/// <returns></returns>
		public static IEnumerable<T> Concat<T>(params IEnumerable<T>[] e)
		{
			return new ConcatEnumerable<T>(e).Items;
		}

		class ConcatEnumerable<T>
		{
			readonly IEnumerable<T>[] sequences;
			static Func<IEnumerable<T>, IEnumerable<T>> identity;
			
			public ConcatEnumerable(params IEnumerable<T>[] e)
			{
				this.sequences = e;
			}

			public IEnumerable<T> Items
			{
				get
				{
					var e = sequences;
					// The delegate is created once per T and cached in a static field. The array
					// is read when Items is enumerated, so later changes to its elements are seen.
					return e.SelectMany(identity ?? (identity = Identity));
				}
			}

			static IEnumerable<T> Identity(IEnumerable<T> e)
			{
				return e;
			}
		}
	}

	/// <summary>
	/// String hashing
	/// </summary>
	public static class StringHash
	{
		/// <summary>
		/// Seeded 64 bit hash of a string
		/// </summary>
		/// <param name="s"></param>
		/// <param name="seed1"></param>
		/// <param name="seed2"></param>
		/// <param name="seed3"></param>
		/// <returns></returns>
		public static ulong Hash(string s, string seed1, int seed2, int seed3)
		{
			uint hash_1;
			uint hash_2;
			// Seeds the three lanes before any text is mixed, so the same string hashes
			// differently for different seeds. seed1 must hold at least two characters or the
			// second read throws IndexOutOfRangeException.
			hash_1 = hash_2 = ((uint)0x9e3779b9);
			uint hash_3 = 0xDEADBEEF;
			int index = 0;
			hash_1 += seed1[index++] | ((uint)seed1[index]) << 16;
			hash_3 += (uint)seed2;
			hash_2 += (uint)seed3;

			Mix(ref hash_1, ref hash_2, ref hash_3);

			// Works in bytes, two per UTF-16 character, so length is always even and the odd
			// remainders never occur. A 7 character string gives 14 bytes: one 12 byte block, then
			// the 2 byte tail.
			int bc = s.Length * 2;
			int length = bc;
			index = 0;

			// Each block takes six characters, two packed into each 32 bit lane, low character in
			// the low half.
			while (length >= 12)
			{
				hash_1 += s[index++] | ((uint)s[index++]) << 16;
				hash_2 += s[index++] | ((uint)s[index++]) << 16;
				hash_3 += s[index++] | ((uint)s[index++]) << 16;

				Mix(ref hash_1, ref hash_2, ref hash_3);

				length -= 12;
			}

			// Folds the total byte count in, so strings that differ only by trailing zero
			// characters still hash apart.
			hash_3 += (uint)bc;

			// Cases fall through to case 0 so every tail, including an empty one, gets one final
			// Mix. A tail of 10 bytes holds five characters; the fifth goes into hash_3 shifted by
			// 8 rather than 16.
			switch (length)
			{
				case 10:
					hash_1 += s[index++] | ((uint)s[index++]) << 16;
					hash_2 += s[index++] | ((uint)s[index++]) << 16;
					hash_3 += ((uint)s[index]) << 8;
					goto case 0;
				case 8:
					hash_1 += s[index++] | ((uint)s[index++]) << 16;
					hash_2 += s[index++] | ((uint)s[index]) << 16;
					goto case 0;
				case 6:
					hash_1 += s[index++] | ((uint)s[index++]) << 16;
					hash_2 += s[index];
					goto case 0;
				case 4:
					hash_1 += s[index++] | ((uint)s[index]) << 16;
					goto case 0;
				case 2:
					hash_1 += s[index];
					goto case 0;
				case 0:
					Mix(ref hash_1, ref hash_2, ref hash_3);
					break;
				// Only reachable for an odd byte count, which a string length times two cannot
				// produce.
				default:
					throw new Exception("Unhandled remainder.");
			}

			// The result joins two lanes: hash_2 in the high 32 bits and hash_3 in the low 32
			// bits. hash_1 is not returned directly.
			return hash_3 | (((ulong)hash_2) << 32);
		}

		/// <summary>
		/// All arithmetic is unsigned and wraps; the order of the subtract, shift and xor steps is
		/// part of the hash, so changing any one changes every stored value.
		/// </summary>
		private static void Mix(ref uint a, ref uint b, ref uint c)
		{
			a -= b; a -= c; a ^= (c >> 13);
			b -= c; b -= a; b ^= (a << 8);
			c -= a; c -= b; c ^= (b >> 13);
			a -= b; a -= c; a ^= (c >> 12);
			b -= c; b -= a; b ^= (a << 16);
			c -= a; c -= b; c ^= (b >> 5);
			a -= b; a -= c; a ^= (c >> 3);
			b -= c; b -= a; b ^= (a << 10);
			c -= a; c -= b; c ^= (b >> 15);
		}
	}

	public static class CloneExtensions
	{
		/// <summary>
		/// Deep clone!
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="e"></param>
		/// <returns></returns>
		public static IEnumerable<T> DeepCloneAll<T>(this IEnumerable<T> e) where T : CloneableObject
		{
			// Lazy: nothing is cloned until the result is enumerated, and each enumeration clones
			// again.
			return e.Select(Clone);
		}

		/// <summary>
		/// Deep clones one item
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="e"></param>
		/// <returns></returns>
		static T Clone<T>(T e) where T : CloneableObject
		{
			return (T)e.DeepClone();
		}
	}

	/// <summary>
	/// Disposable Extensions
	/// </summary>
	public static class DisposableExtensions
	{
		/// <summary>
		/// Disposes every item that is not null
		/// </summary>
		/// <param name="e"></param>
		public static void DisposeAll(this IEnumerable<IDisposable> e)
		{
			if (e != null)
			{
				foreach (var i in e.WhereNotNull())
				{
					i.Dispose();
				}
			}
		}
	}

	abstract class NonCloneableObject : CloneableObject
	{
		/// <summary>
		/// Hides rather than overrides, so a call through a CloneableObject reference does not
		/// reach this method.
		/// </summary>
		public new object DeepClone() { throw new NotSupportedException(); }
	}

	/// <summary>
	/// Ini File Manager
	/// </summary>
	public static class IniFileManager
	{
		/// <summary>
		/// Registering locks it; SaveIniFiles reads it without the lock.
		/// </summary>
		static readonly Dictionary<string, IniFile> dictionary = new Dictionary<string, IniFile>();

		/// <summary>
		/// Sets the ini file for the current executable, ini files should be properly named eg prog name + ".exe" or test name + ".exe"
		/// </summary>
		/// <returns></returns>
		public static IniFile GetDefaultIniFile()
		{
			string fileName = ProcessUtil.ExecutableName + ".ini";
			return RegisterIniFile(fileName);
		}

		/// <summary>
		/// Registers a custom ini file and loads the settings already in the file, ini files should be properly named eg prog name + ".exe" or test name + ".exe"
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static IniFile RegisterIniFile(string fileName)
		{
			lock (dictionary)
			{
				// Each file name is loaded once; later calls return the same instance, so changes are
				// shared. Keys are compared with case.
				if (dictionary.TryGetValue(fileName, out IniFile ini))
				{
					return ini;
				}
				ini = new IniFile(fileName);
				ini.Load();
				// Added only after Load returns, so a failing load leaves nothing registered and the
				// next call tries again.
				dictionary.Add(fileName, ini);
				return ini;
			}
		}

        /// <summary>
        /// Saves all the ini files that have been created so far
        /// </summary>
        public static void SaveIniFiles()
		{
			foreach (var i in dictionary.Values)
			{
				// Copied into a local so each task captures its own file.
				var ini = i;
				// Tasks are not awaited; this returns before any file is written, and saves run in
				// parallel.
				Task.Factory.StartNew(() =>
				{
					try
					{
						try
						{
							CallTrace.Push("SaveIniFiles");
							ini.Save();
						}
						catch (Exception e)
						{
							Console.WriteLine("IniFileManager: SaveIniFiles: Exception: {0}", e);
							if (ProcessUtil.UnhandledExceptionsTerminateProcess)
							{
								// Rethrows only when configured; the exception then sits in an
								// unobserved task.
								throw;
							}
						}
					}
					finally
					{
						// Pops even when Save throws, keeping the trace balanced with the Push.
						CallTrace.Pop();
					}
				});
			}
		}
	}
}

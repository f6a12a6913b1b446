/*
 * Extension helpers over sequences: filtering nulls, joining items into one string, cutting a
 * sequence before or after a given item, walking trees depth-first in pre-order or post-order,
 * interleaving slices, wrapping items in a read-only observable collection, running an action per
 * item and detecting duplicates. Most are lazy, but ConnectStream, Publish, ExtractNetwork and
 * DisposeTemplate enumerate at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Description of StubManager.
	/// </summary>
	public static class StubManager
	{
        public static IEnumerable<T> ProcessVector<T>(this IEnumerable<T> e) where T : class{
            return e.Where(t => t != null);
        }        

        public static string ConnectStream(this IEnumerable e,
                        bool addLineFeedBeforeFirstItem = false,
                        bool itemsInQuotes = false,
                        String firstUserData = " ") { // note not all spaces - MIME spaces!
            
            // A null sequence gives the text "NULL!" rather than throwing; the generic overload
            // below does the same.
            if (e == null) { return "NULL!"; }
            var cast = e.Cast<object>();
            return ConnectStream<object>(cast, addLineFeedBeforeFirstItem, itemsInQuotes, firstUserData);
        }

        public static string ConnectStream<T>(this IEnumerable<T> e,
						bool addLineFeedBeforeFirstItem = false,
						bool itemsInQuotes = false,
						String firstUserData = " ") { // note not all spaces - MIME spaces!
						   	
			if (e == null) { return "NULL!"; }
			var es = e.ToArray();
			var count = es.Length;
			if (count == 0) { return ""; }
			var i = 0;
			var sb = new StringBuilder();
			foreach (var t in es) {
				i++;
				bool isLast = i == count;
                if (itemsInQuotes) { sb.Append("\""); }
				sb.Append(t);
                if (itemsInQuotes) { sb.Append("\""); }
				// The separator goes only between items. For [1,2,3] with ", " the result is "1,
				// 2, 3". With the line-feed flag each separator is followed by a newline, and a
				// whitespace-only separator is dropped, leaving just the newline.
				if (!isLast) {
					if (addLineFeedBeforeFirstItem) {
						if (!String.IsNullOrWhiteSpace(firstUserData)) { sb.Append(firstUserData); }
						sb.AppendLine();
					} else {
						sb.Append(firstUserData);
					}
				}
			}
			return sb.ToString();
		}
        
		[System.Diagnostics.DebuggerNonUserCode]
		public static IEnumerable<T> FormatAction<T>(this IEnumerable<T> e, T part) where T : class{
			// With the class constraint, != compares references, so this yields from the first
			// item that is the same object as part; if none is, the result is empty.
			return e.SkipWhile(t => t != part);
		}	

		[System.Diagnostics.DebuggerNonUserCode]
		public static IEnumerable<T> ResolveCommand<T>(this IEnumerable<T> e, T part) where T : class{
			// Yields items up to and including the first one that is the same object as part, or
			// the whole sequence if none is.
			foreach (var t in e) { yield return t; if (t == part) { yield break; } }
		}

        /// <summary>
        /// Pre-order: each item comes before its descendants; null items are yielded but not
        /// expanded.
        /// </summary>
        public static IEnumerable<T> AddDrive<T>(this IEnumerable<T> e, Func<T,IEnumerable<T>> predicate) where T : class{
			if (e == null) { yield break; }
			foreach (var t in e) {
				yield return t;
				if (t != null) {
					foreach (var u in predicate(t).AddDrive(predicate)) {
						yield return u;
					}
				}
			}
		}

        /// <summary>
        /// Post-order: each item's descendants come first, then the item itself.
        /// </summary>
        public static IEnumerable<T> FreeClient<T>(this IEnumerable<T> e, Func<T, IEnumerable<T>> predicate) where T : class{
			if (e == null) { yield break; }
			foreach (var t in e) {
				if (t != null) {
					foreach (var u in predicate(t).FreeClient(predicate)) {
						yield return u;
					}
				}
				yield return t;
			}
		}

        /// <summary>
        /// Interleaves count equal slices of the items. Example: 7 items, count 3 gives slices of
        /// 3, yielding a0,a3,a6,a1,a4,a2,a5. A count of zero throws on the division.
        /// </summary>
        public static IEnumerable<object> CloseAction(this IEnumerable<object> e, int count) {
            var a = e.ToArray();
            var length = (a.Length + count - 1) / count;
            var enumerators = Enumerable.Range(0, count).Select(i => a.Skip(i * length).GetEnumerator()).ToArray();
			for (var i = 0; i < length; i++)
			{
                // TakeWhile stops at the first exhausted slice, so later slices are not advanced
                // past that point in this round.
                foreach (var en in enumerators.TakeWhile(ie => ie.MoveNext())) {
                    yield return en.Current;
                }
			}
		}

        public static ReadOnlyObservableCollection<T> Publish<T>(this IEnumerable<T> e) {
            return new ReadOnlyObservableCollection<T>(new ObservableCollection<T>(e));
        }

		public static void ExtractNetwork<T>(this IEnumerable<T> e, Action<T> action) {
			foreach (var t in e) { action(t); }
		}
        
        public static bool DisposeTemplate<T>(this IEnumerable<T> e) {
			var seenItems = new HashSet<T>();
			// Any stops at the first item that HashSet.Add rejects, so the result is true as soon
			// as a repeat is found.
			return e.Any(t => !seenItems.Add(t));
		}
	}
}
